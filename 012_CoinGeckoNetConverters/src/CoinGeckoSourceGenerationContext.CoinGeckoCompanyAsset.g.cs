using CoinGecko.Net.Objects.Models;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the read-side metadata for the seven company-asset fields. The order here matches
        /// the write order in CoinGeckoCompanyAssetSerializeHandler, so a field added or removed in
        /// one place must be changed in the other too, or reading and writing will disagree.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoCompanyAssetPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[7];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCompanyAsset),
                Converter = null,
                Getter = static obj => ((CoinGeckoCompanyAsset)obj).Name,
                Setter = static (obj, value) => ((CoinGeckoCompanyAsset)obj).Name = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(CoinGeckoCompanyAsset).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // The string properties are marked as non-nullable for both get and set. When nullable
            // annotations are respected by the options, a JSON null for name, symbol or country is
            // then rejected instead of being stored.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCompanyAsset),
                Converter = null,
                Getter = static obj => ((CoinGeckoCompanyAsset)obj).Symbol,
                Setter = static (obj, value) => ((CoinGeckoCompanyAsset)obj).Symbol = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Symbol",
                JsonPropertyName = "symbol",
                AttributeProviderFactory = static () => typeof(CoinGeckoCompanyAsset).GetProperty("Symbol", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCompanyAsset),
                Converter = null,
                Getter = static obj => ((CoinGeckoCompanyAsset)obj).Country,
                Setter = static (obj, value) => ((CoinGeckoCompanyAsset)obj).Country = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Country",
                JsonPropertyName = "country",
                AttributeProviderFactory = static () => typeof(CoinGeckoCompanyAsset).GetProperty("Country", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCompanyAsset),
                Converter = null,
                Getter = static obj => ((CoinGeckoCompanyAsset)obj).TotalHoldings,
                Setter = static (obj, value) => ((CoinGeckoCompanyAsset)obj).TotalHoldings = value,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "TotalHoldings",
                JsonPropertyName = "total_holdings",
                AttributeProviderFactory = static () => typeof(CoinGeckoCompanyAsset).GetProperty("TotalHoldings", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)
            };
            // No nullability flags are set for the decimal? properties, so a JSON null there is
            // accepted and leaves the property null.
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCompanyAsset),
                Converter = null,
                Getter = static obj => ((CoinGeckoCompanyAsset)obj).TotalEntryValueUsd,
                Setter = static (obj, value) => ((CoinGeckoCompanyAsset)obj).TotalEntryValueUsd = value,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "TotalEntryValueUsd",
                JsonPropertyName = "total_entry_value_usd",
                AttributeProviderFactory = static () => typeof(CoinGeckoCompanyAsset).GetProperty("TotalEntryValueUsd", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCompanyAsset),
                Converter = null,
                Getter = static obj => ((CoinGeckoCompanyAsset)obj).TotalCurrentValueUsd,
                Setter = static (obj, value) => ((CoinGeckoCompanyAsset)obj).TotalCurrentValueUsd = value,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "TotalCurrentValueUsd",
                JsonPropertyName = "total_current_value_usd",
                AttributeProviderFactory = static () => typeof(CoinGeckoCompanyAsset).GetProperty("TotalCurrentValueUsd", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            var info6 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCompanyAsset),
                Converter = null,
                Getter = static obj => ((CoinGeckoCompanyAsset)obj).PercentageOfTotalSupply,
                Setter = static (obj, value) => ((CoinGeckoCompanyAsset)obj).PercentageOfTotalSupply = value,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "PercentageOfTotalSupply",
                JsonPropertyName = "percentage_of_total_supply",
                AttributeProviderFactory = static () => typeof(CoinGeckoCompanyAsset).GetProperty("PercentageOfTotalSupply", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);

            return properties;
        }
        /// <summary>
        /// Fast-path writer that emits the object directly instead of walking property metadata. It
        /// writes all seven properties unconditionally, so a property ignore condition set on the
        /// metadata above has no effect on output produced through this path.
        /// </summary>
        private void CoinGeckoCompanyAssetSerializeHandler(Utf8JsonWriter writer, CoinGeckoCompanyAsset? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Names go through the pre-encoded PropName_ fields, so the JSON key here and the
            // JsonPropertyName in the metadata must be kept identical by hand. For example, "name"
            // here and "name" in info0.
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_symbol, value.Symbol);
            writer.WriteString(PropName_country, value.Country);
            writer.WritePropertyName(PropName_total_holdings);
            // The nullable decimals go through JsonSerializer with the NullableDecimal type info,
            // so a null value is written as a JSON null after its property name rather than being
            // skipped. The property name must be written first, or the writer would reject a bare
            // value inside an object.
            JsonSerializer.Serialize(writer, value.TotalHoldings, NullableDecimal);
            writer.WritePropertyName(PropName_total_entry_value_usd);
            JsonSerializer.Serialize(writer, value.TotalEntryValueUsd, NullableDecimal);
            writer.WritePropertyName(PropName_total_current_value_usd);
            JsonSerializer.Serialize(writer, value.TotalCurrentValueUsd, NullableDecimal);
            writer.WritePropertyName(PropName_percentage_of_total_supply);
            JsonSerializer.Serialize(writer, value.PercentageOfTotalSupply, NullableDecimal);
            writer.WriteEndObject();
        }

        public JsonTypeInfo<CoinGeckoCompanyAsset[]> CoinGeckoCompanyAssetArray
        {
            // Resolved lazily through Options, so a custom converter or resolver registered on the
            // options can take over. The ??= caches the first result, and later calls return that
            // same instance.
            get => _CoinGeckoCompanyAssetArray ??= (JsonTypeInfo<CoinGeckoCompanyAsset[]>)Options.GetTypeInfo(typeof(CoinGeckoCompanyAsset[]));
        }

        private JsonTypeInfo<CoinGeckoCompanyAsset[]> Create_CoinGeckoCompanyAssetArray(JsonSerializerOptions options)
        {
            // If the options carry a runtime converter for the array type, that converter's type
            // info is used and the generated serialize handler is bypassed entirely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoCompanyAsset[]>(options, out JsonTypeInfo<CoinGeckoCompanyAsset[]>? jsonTypeInfo))
            {
                var info = new JsonCollectionInfoValues<CoinGeckoCompanyAsset[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoCompanyAssetArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, info);
                jsonTypeInfo.NumberHandling = default(JsonNumberHandling?);

            }
            // The originating resolver is set on both branches, so the type info is attributed to
            // this context even when a runtime converter supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// A null array is written as a JSON null. A null element is written as a JSON null at its
        /// position, because the element handler writes null values. An empty array becomes [].
        /// </summary>
        private void CoinGeckoCompanyAssetArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoCompanyAsset?[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoCompanyAssetSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        public JsonTypeInfo<CoinGeckoCompanyHolding> CoinGeckoCompanyHolding
        {
            get => _CoinGeckoCompanyHolding ??= (JsonTypeInfo<CoinGeckoCompanyHolding>)Options.GetTypeInfo(typeof(CoinGeckoCompanyHolding));
        }

        private JsonTypeInfo<CoinGeckoCompanyHolding> Create_CoinGeckoCompanyHolding(JsonSerializerOptions options)
        {
            // Same pattern as the array: a runtime custom converter for CoinGeckoCompanyHolding
            // takes precedence over the generated metadata below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoCompanyHolding>(options, out JsonTypeInfo<CoinGeckoCompanyHolding> jsonTypeInfo))
            {
                var info = new JsonObjectInfoValues<CoinGeckoCompanyHolding>
                {
                    ObjectCreator = static () => new CoinGeckoCompanyHolding(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoCompanyHoldingPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = default(JsonNumberHandling),
                    SerializeHandler = CoinGeckoCompanyHoldingSerializeHandler,
                    ConstructorAttributeProviderFactory = static () => typeof(CoinGeckoCompanyHolding).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null)
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, info);
                jsonTypeInfo.NumberHandling = default(JsonNumberHandling?);

            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
