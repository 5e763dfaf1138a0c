using CoinGecko.Net.Objects.Models;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Built on first access and cached in the backing field; the lookup goes through Options
        /// so a converter registered at runtime can take the place of this generated metadata.
        /// </summary>
        public JsonTypeInfo<CoinGeckoTicker[]> CoinGeckoTickerArray => _CoinGeckoTickerArray ??= (JsonTypeInfo<CoinGeckoTicker[]>)Options.GetTypeInfo(typeof(CoinGeckoTicker[]));

        private JsonTypeInfo<CoinGeckoTicker[]> Create_CoinGeckoTickerArray(JsonSerializerOptions options)
        {
            // A custom converter registered in the options for this type wins, and then none of
            // the generated array metadata below is used.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoTicker[]>(options, out JsonTypeInfo<CoinGeckoTicker[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<CoinGeckoTicker[]> info = new JsonCollectionInfoValues<CoinGeckoTicker[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoTickerArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<CoinGeckoTicker>(options, info);
                // Null leaves number handling to the options rather than pinning a per-type
                // setting.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both paths so the returned metadata always names this context as its source,
            // including the converter path.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Fast path used when serializing; a null array is written as JSON null, while an empty
        /// array gives "[]".
        /// </summary>
        private void CoinGeckoTickerArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoTicker[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                // Each element goes through the serializer with the ticker metadata, not a direct
                // handler call, so a custom converter or other metadata for CoinGeckoTicker is
                // still honoured.
                JsonSerializer.Serialize(writer, value[i], CoinGeckoTicker);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<CoinGeckoTickers> CoinGeckoTickers => _CoinGeckoTickers ??= (JsonTypeInfo<CoinGeckoTickers>)Options.GetTypeInfo(typeof(CoinGeckoTickers));

        private JsonTypeInfo<CoinGeckoTickers> Create_CoinGeckoTickers(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoTickers>(options, out JsonTypeInfo<CoinGeckoTickers> jsonTypeInfo))
            {
                JsonObjectInfoValues<CoinGeckoTickers> objectInfo = new JsonObjectInfoValues<CoinGeckoTickers>()
                {
                    ObjectCreator = () => new CoinGeckoTickers(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoTickersPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(CoinGeckoTickers).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Array.Empty<Type>(), null),
                    SerializeHandler = CoinGeckoTickersSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<CoinGeckoTickers>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] CoinGeckoTickersPropInit(JsonSerializerOptions options)
        {
            // The size must match the number of properties filled below; the order here is the
            // order used when reading metadata.
            var properties = new JsonPropertyInfo[2];
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTickers),
                Converter = null,
                Getter = static obj => ((CoinGeckoTickers)obj).Name!,
                Setter = static (obj, value) => ((CoinGeckoTickers)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(CoinGeckoTickers).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Both properties are declared non-nullable, so with nullable annotations respected by
            // the options, a JSON null for them is rejected on read and a null value is rejected
            // on write.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<CoinGeckoTicker[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTickers),
                Converter = null,
                Getter = static obj => ((CoinGeckoTickers)obj).Tickers!,
                Setter = static (obj, value) => ((CoinGeckoTickers)obj).Tickers = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Tickers",
                JsonPropertyName = "tickers",
                AttributeProviderFactory = static () => typeof(CoinGeckoTickers).GetProperty("Tickers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoTicker[]), System.Array.Empty<Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            return properties;
        }

        private void CoinGeckoTickersSerializeHandler(Utf8JsonWriter writer, CoinGeckoTickers? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Property order in the output is fixed here: "name" first, then "tickers"; a null
            // Name is written as JSON null by WriteString.
            writer.WriteString(PropName_name, value.Name!);
            writer.WritePropertyName(PropName_tickers);
            // The array handler is called directly, so a null Tickers becomes "tickers": null and
            // the items go through the ticker metadata as above.
            CoinGeckoTickerArraySerializeHandler(writer, value.Tickers);

            writer.WriteEndObject();
        }

        public JsonTypeInfo<CoinGeckoTickers[]> CoinGeckoTickersArray => _CoinGeckoTickersArray ??= (JsonTypeInfo<CoinGeckoTickers[]>)Options.GetTypeInfo(typeof(CoinGeckoTickers[]));

        private JsonTypeInfo<CoinGeckoTickers[]> Create_CoinGeckoTickersArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoTickers[]>(options, out JsonTypeInfo<CoinGeckoTickers[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<CoinGeckoTickers[]> info = new JsonCollectionInfoValues<CoinGeckoTickers[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoTickersArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<CoinGeckoTickers>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoTickersArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoTickers[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                // Unlike the single-ticker array, each group is written through this context's own
                // handler, so a runtime converter for CoinGeckoTickers would not apply to the
                // elements here.
                CoinGeckoTickersSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        public JsonTypeInfo<CoinGeckoTrendingAsset> CoinGeckoTrendingAsset => _CoinGeckoTrendingAsset ??= (JsonTypeInfo<CoinGeckoTrendingAsset>)Options.GetTypeInfo(typeof(CoinGeckoTrendingAsset));

        private JsonTypeInfo<CoinGeckoTrendingAsset> Create_CoinGeckoTrendingAsset(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoTrendingAsset>(options, out JsonTypeInfo<CoinGeckoTrendingAsset> jsonTypeInfo))
            {
                JsonObjectInfoValues<CoinGeckoTrendingAsset> objectInfo = new JsonObjectInfoValues<CoinGeckoTrendingAsset>()
                {
                    ObjectCreator = () => new CoinGeckoTrendingAsset(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoTrendingAssetPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(CoinGeckoTrendingAsset).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Array.Empty<Type>(), null),
                    SerializeHandler = CoinGeckoTrendingAssetSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<CoinGeckoTrendingAsset>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
