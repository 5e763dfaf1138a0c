/*
 * Supplies System.Text.Json metadata for a fixed set of types: booleans, decimals and doubles with
 * their nullable forms, the API usage model, and an array of that model. Each public property
 * fetches the metadata for its type from Options on first read and caches it. Each Create_ method
 * builds that metadata, and a converter registered on the options at runtime wins over the
 * built-in one; either way the method then stamps this context as the originating resolver. For
 * the usage model, descriptors come lazily from CoinGeckoApiUsagePropInit, and writing can also go
 * through CoinGeckoApiUsageSerializeHandler, so both must use the same five JSON names.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// The ??= caches the first cast result, so later reads skip the Options lookup. If two
        /// threads read at once, each may fetch, and the last assignment wins.
        /// </summary>
        public JsonTypeInfo<Boolean> Boolean => _Boolean ??= (JsonTypeInfo<Boolean>)Options.GetTypeInfo(typeof(Boolean));

        private JsonTypeInfo<Boolean> Create_Boolean(JsonSerializerOptions options)
        {
            // A bool converter added to the options at runtime takes precedence. The built-in
            // boolean converter is used only when the options have none.
            if (!TryGetTypeInfoForRuntimeCustomConverter<Boolean>(options, out JsonTypeInfo<Boolean>? jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<Boolean>(options, JsonMetadataServices.BooleanConverter);
            }

            // This is set on both branches, so the metadata names this context as its source
            // whichever converter was picked.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// This is cached the same way as Boolean. Keeping a separate entry for bool? matters
        /// because the serializer asks for Nullable&lt;bool&gt; as its own type.
        /// </summary>
        public JsonTypeInfo<Nullable<Boolean>> NullableBoolean => _NullableBoolean ??= (JsonTypeInfo<Nullable<Boolean>>)Options.GetTypeInfo(typeof(Nullable<Boolean>));

        private JsonTypeInfo<Nullable<Boolean>> Create_NullableBoolean(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Nullable<Boolean>>(options, out JsonTypeInfo<Nullable<Boolean>>? jsonTypeInfo))
            {
                // The nullable converter wraps the bool converter resolved from these same
                // options. JSON null then reads as null, and any other token goes to the inner
                // converter, so a runtime bool converter also shapes bool?.
                JsonConverter converter = JsonMetadataServices.GetNullableConverter<Boolean>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<Nullable<Boolean>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<Decimal> Decimal => _Decimal ??= (JsonTypeInfo<Decimal>)Options.GetTypeInfo(typeof(Decimal));

        private JsonTypeInfo<Decimal> Create_Decimal(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Decimal>(options, out JsonTypeInfo<Decimal>? jsonTypeInfo))
            {
                // Without a runtime override, decimals are read and written by the built-in
                // decimal converter. The options' number handling still applies, because no
                // per-type handling is set here.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<Decimal>(options, JsonMetadataServices.DecimalConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<Nullable<Decimal>> NullableDecimal => _NullableDecimal ??= (JsonTypeInfo<Nullable<Decimal>>)Options.GetTypeInfo(typeof(Nullable<Decimal>));

        private JsonTypeInfo<Nullable<Decimal>> Create_NullableDecimal(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Nullable<Decimal>>(options, out JsonTypeInfo<Nullable<Decimal>>? jsonTypeInfo))
            {
                // This follows the same wrapping as bool?: null maps to null, and any value is
                // handed to whichever decimal converter the options resolve.
                JsonConverter converter = JsonMetadataServices.GetNullableConverter<Decimal>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<Nullable<Decimal>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<Double> Double => _Double ??= (JsonTypeInfo<Double>)Options.GetTypeInfo(typeof(Double));

        private JsonTypeInfo<Double> Create_Double(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Double>(options, out JsonTypeInfo<Double>? jsonTypeInfo))
            {
                // This is the default path for double when the options carry no custom converter
                // for it.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<Double>(options, JsonMetadataServices.DoubleConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public JsonTypeInfo<Nullable<Double>> NullableDouble => _NullableDouble ??= (JsonTypeInfo<Nullable<Double>>)Options.GetTypeInfo(typeof(Nullable<Double>));

        private JsonTypeInfo<Nullable<Double>> Create_NullableDouble(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Nullable<Double>>(options, out JsonTypeInfo<Nullable<Double>>? jsonTypeInfo))
            {
                // The inner double converter comes from the options, so a double converter
                // registered there also applies to double?.
                JsonConverter converter = JsonMetadataServices.GetNullableConverter<Double>(options);
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<Nullable<Double>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// This caches the usage model's metadata on first read. It relies on the options resolving
        /// that type to an instance of exactly this generic type, or the cast throws.
        /// </summary>
        public JsonTypeInfo<CoinGecko.Net.Objects.Models.CoinGeckoApiUsage> CoinGeckoApiUsage => _CoinGeckoApiUsage ??= (JsonTypeInfo<CoinGecko.Net.Objects.Models.CoinGeckoApiUsage>)Options.GetTypeInfo(typeof(CoinGecko.Net.Objects.Models.CoinGeckoApiUsage));

        private JsonTypeInfo<CoinGecko.Net.Objects.Models.CoinGeckoApiUsage> Create_CoinGeckoApiUsage(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGecko.Net.Objects.Models.CoinGeckoApiUsage>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage>? jsonTypeInfo))
            {
                // The model is created through its parameterless constructor with no constructor
                // parameters to bind. Every value is therefore filled afterwards through the
                // property setters described in CoinGeckoApiUsagePropInit.
                JsonObjectInfoValues<CoinGecko.Net.Objects.Models.CoinGeckoApiUsage> objectInfo = new()
                {
                    ObjectCreator = static () => new CoinGecko.Net.Objects.Models.CoinGeckoApiUsage(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoApiUsagePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CoinGeckoApiUsageSerializeHandler
                };

                // NumberHandling left null means the model follows whatever number handling the
                // options specify instead of overriding it.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// This builds one descriptor per serialized property, which the metadata-driven reader and
        /// writer use to match and emit names. The array length of five must match the number of
        /// slots filled below.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoApiUsagePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[5];
            // Plan maps the C# name "Plan" to the JSON key "plan". With Converter null, the
            // options' string converter handles it.
            var info0 = new JsonPropertyInfoValues<String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoApiUsage),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).Plan,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).Plan = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Plan",
                JsonPropertyName = "plan",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage).GetProperty("Plan", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Both flags false mark Plan as non-nullable in both directions. When the options
            // respect nullable annotations, a JSON null for "plan" is rejected on read, and a null
            // Plan is rejected on write.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            // The four remaining properties are Int64 and use snake_case keys. For example, JSON
            // "rate_limit_request_per_minute": 30 sets RateLimitRequestPerMinute to 30 through
            // this setter.
            var info1 = new JsonPropertyInfoValues<Int64>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoApiUsage),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).RateLimitRequestPerMinute,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).RateLimitRequestPerMinute = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RateLimitRequestPerMinute",
                JsonPropertyName = "rate_limit_request_per_minute",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage).GetProperty("RateLimitRequestPerMinute", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new JsonPropertyInfoValues<Int64>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoApiUsage),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).MonthlyCallCredit,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).MonthlyCallCredit = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MonthlyCallCredit",
                JsonPropertyName = "monthly_call_credit",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage).GetProperty("MonthlyCallCredit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            // Like the other counters, this takes no nullability flags, because a long can never
            // hold null.
            var info3 = new JsonPropertyInfoValues<Int64>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoApiUsage),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).CurrentTotalMonthlyCalls,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).CurrentTotalMonthlyCalls = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CurrentTotalMonthlyCalls",
                JsonPropertyName = "current_total_monthly_calls",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage).GetProperty("CurrentTotalMonthlyCalls", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new JsonPropertyInfoValues<Int64>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoApiUsage),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).CurrentRemainingMonthlyCalls,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoApiUsage)obj).CurrentRemainingMonthlyCalls = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CurrentRemainingMonthlyCalls",
                JsonPropertyName = "current_remaining_monthly_calls",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage).GetProperty("CurrentRemainingMonthlyCalls", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            return properties;
        }

        /// <summary>
        /// This writes the model directly, without walking the property descriptors. Its keys and
        /// order must therefore stay in step with CoinGeckoApiUsagePropInit, or the two write paths
        /// will disagree.
        /// </summary>
        private void CoinGeckoApiUsageSerializeHandler(Utf8JsonWriter writer, CoinGecko.Net.Objects.Models.CoinGeckoApiUsage? value)
        {
            // A null model becomes a bare JSON null rather than an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // With Plan "pro" and counters 30, 500, 120 and 380, the output is
            // {"plan":"pro","rate_limit_request_per_minute":30,"monthly_call_credit":500,"current_total_monthly_calls":120,"current_remaining_monthly_calls":380}.
            writer.WriteStartObject();

            // The keys come from the PropName_ fields rather than literal strings. If Plan is
            // null, Utf8JsonWriter.WriteString writes the key with a JSON null value.
            writer.WriteString(PropName_plan, value.Plan);
            // The counters are written as plain JSON numbers, ignoring any number handling from
            // the options.
            writer.WriteNumber(PropName_rate_limit_request_per_minute, value.RateLimitRequestPerMinute);
            writer.WriteNumber(PropName_monthly_call_credit, value.MonthlyCallCredit);
            writer.WriteNumber(PropName_current_total_monthly_calls, value.CurrentTotalMonthlyCalls);
            writer.WriteNumber(PropName_current_remaining_monthly_calls, value.CurrentRemainingMonthlyCalls);

            writer.WriteEndObject();
        }

        /// <summary>
        /// This caches the array metadata with the same lazy pattern. Reading it makes the options
        /// resolve the array type, whose elements use the usage model's metadata.
        /// </summary>
        public JsonTypeInfo<CoinGecko.Net.Objects.Models.CoinGeckoApiUsage[]> CoinGeckoApiUsageArray => _CoinGeckoApiUsageArray ??= (JsonTypeInfo<CoinGecko.Net.Objects.Models.CoinGeckoApiUsage[]>)Options.GetTypeInfo(typeof(CoinGecko.Net.Objects.Models.CoinGeckoApiUsage[]));
    }
}
