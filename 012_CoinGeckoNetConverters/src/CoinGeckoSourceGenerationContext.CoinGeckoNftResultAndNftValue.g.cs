using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using CoinGecko.Net.Objects.Models;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the four string property descriptors for CoinGeckoNftResult; the array order is
        /// the order the reflection-free metadata exposes them, and each JsonPropertyName here must
        /// match the name written by CoinGeckoNftResultSerializeHandler.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoNftResultPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[4];
            var info0 = new JsonPropertyInfoValues<string> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult), Converter = null, Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult)obj).Id, Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult)obj).Id = value!, IgnoreCondition = null, HasJsonInclude = false, IsExtensionData = false, NumberHandling = null, PropertyName = "Id", JsonPropertyName = "id", AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null) };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Id, Name and Symbol are marked non-nullable for get and set, so with
            // nullable-annotation enforcement on, a JSON null for these is rejected instead of
            // stored.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new JsonPropertyInfoValues<string> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult), Converter = null, Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult)obj).Name, Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult)obj).Name = value!, IgnoreCondition = null, HasJsonInclude = false, IsExtensionData = false, NumberHandling = null, PropertyName = "Name", JsonPropertyName = "name", AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null) };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2 = new JsonPropertyInfoValues<string> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult), Converter = null, Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult)obj).Symbol, Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult)obj).Symbol = value!, IgnoreCondition = null, HasJsonInclude = false, IsExtensionData = false, NumberHandling = null, PropertyName = "Symbol", JsonPropertyName = "symbol", AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult).GetProperty("Symbol", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null) };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            // Only ThumbnailImage leaves the nullability flags at their defaults, so a missing or
            // null "thumb" is tolerated where the other three fields are not.
            var info3 = new JsonPropertyInfoValues<string> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult), Converter = null, Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult)obj).ThumbnailImage, Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult)obj).ThumbnailImage = value!, IgnoreCondition = null, HasJsonInclude = false, IsExtensionData = false, NumberHandling = null, PropertyName = "ThumbnailImage", JsonPropertyName = "thumb", AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult).GetProperty("ThumbnailImage", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null) };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            return properties;
        }

        /// <summary>
        /// Fast-path writer used when the options allow it; it skips the property metadata, so
        /// renaming a JSON name above without changing the PropName_ constant here would make
        /// reading and writing disagree.
        /// </summary>
        private void CoinGeckoNftResultSerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // WriteString emits a JSON null when the string is null, so a null Id still produces
            // "id": null rather than omitting the key.
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_symbol, value.Symbol);
            writer.WriteString(PropName_thumb, value.ThumbnailImage);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Cached on first use; the cast is valid only because Options resolves this type through
        /// this context.
        /// </summary>
        public JsonTypeInfo<CoinGeckoNftResult[]> CoinGeckoNftResultArray => _CoinGeckoNftResultArray ??= (JsonTypeInfo<CoinGeckoNftResult[]>)Options.GetTypeInfo(typeof(CoinGeckoNftResult[]));
        private JsonTypeInfo<CoinGeckoNftResult[]> Create_CoinGeckoNftResultArray(JsonSerializerOptions options)
        {
            // A converter registered at runtime for the array type wins over the generated
            // metadata; only when none exists is the array info built here.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoNftResult[]>(options, out JsonTypeInfo<CoinGeckoNftResult[]> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<CoinGeckoNftResult[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoNftResultArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Set in both branches so that even a runtime-converter type info reports this context
            // as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes each element through the object fast path; a null element inside the array
        /// becomes a JSON null, and an empty array becomes [].
        /// </summary>
        private void CoinGeckoNftResultArraySerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoNftResultSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<CoinGeckoNftValue> CoinGeckoNftValue => _CoinGeckoNftValue ??= (JsonTypeInfo<CoinGeckoNftValue>)Options.GetTypeInfo(typeof(CoinGeckoNftValue));
        private JsonTypeInfo<CoinGeckoNftValue> Create_CoinGeckoNftValue(JsonSerializerOptions options)
        {
            // Same precedence rule as for the arrays: a runtime custom converter replaces the
            // generated object metadata.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoNftValue>(options, out JsonTypeInfo<CoinGeckoNftValue> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<CoinGeckoNftValue>
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoNftValuePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Array.Empty<System.Type>(), null),
                    SerializeHandler = CoinGeckoNftValueSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<CoinGeckoNftValue>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] CoinGeckoNftValuePropInit(JsonSerializerOptions options)
        {
            // Both prices are nullable decimals, so the API may omit either value or send null
            // without the read failing.
            var properties = new JsonPropertyInfo[2];
            // The value! suppression only quiets the compiler; a null still flows into the
            // nullable property unchanged.
            var info0 = new JsonPropertyInfoValues<decimal?> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue), Converter = null, Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue)obj).NativeCurrency, Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue)obj).NativeCurrency = value!, IgnoreCondition = null, HasJsonInclude = false, IsExtensionData = false, NumberHandling = null, PropertyName = "NativeCurrency", JsonPropertyName = "native_currency", AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue).GetProperty("NativeCurrency", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null) };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<decimal?>(options, info0);
            var info1 = new JsonPropertyInfoValues<decimal?> { IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue), Converter = null, Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue)obj).Usd, Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue)obj).Usd = value!, IgnoreCondition = null, HasJsonInclude = false, IsExtensionData = false, NumberHandling = null, PropertyName = "Usd", JsonPropertyName = "usd", AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue).GetProperty("Usd", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null) };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<decimal?>(options, info1);
            return properties;
        }

        private void CoinGeckoNftValueSerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Unlike the string fields, the decimals go through JsonSerializer with the
            // NullableDecimal type info so that any number handling or converter configured for
            // decimal? applies; a null price is written as a JSON null, never skipped.
            writer.WritePropertyName(PropName_native_currency);
            JsonSerializer.Serialize(writer, value.NativeCurrency, NullableDecimal);
            writer.WritePropertyName(PropName_usd);
            JsonSerializer.Serialize(writer, value.Usd, NullableDecimal);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Cached the same way as the other type-info properties; the lookup happens once per
        /// context instance.
        /// </summary>
        public JsonTypeInfo<CoinGeckoNftValue[]> CoinGeckoNftValueArray => _CoinGeckoNftValueArray ??= (JsonTypeInfo<CoinGeckoNftValue[]>)Options.GetTypeInfo(typeof(CoinGeckoNftValue[]));
        private JsonTypeInfo<CoinGeckoNftValue[]> Create_CoinGeckoNftValueArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoNftValue[]>(options, out JsonTypeInfo<CoinGeckoNftValue[]> jsonTypeInfo))
            {
                var collectionInfo = new JsonCollectionInfoValues<CoinGeckoNftValue[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoNftValueArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Mirrors the NFT result array writer: null array gives null, null entries give null, and
        /// element order is preserved.
        /// </summary>
        private void CoinGeckoNftValueArraySerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoNftValueSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Type info for price candles, resolved and cached through Options like the others.
        /// </summary>
        public JsonTypeInfo<CoinGeckoOhlc> CoinGeckoOhlc => _CoinGeckoOhlc ??= (JsonTypeInfo<CoinGeckoOhlc>)Options.GetTypeInfo(typeof(CoinGeckoOhlc));
    }
}
