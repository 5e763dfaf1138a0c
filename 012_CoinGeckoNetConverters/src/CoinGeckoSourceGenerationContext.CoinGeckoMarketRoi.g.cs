#pragma warning disable SYSLIB1224

namespace CoinGecko.Net.Converters
{
    using global::CoinGecko.Net.Objects.Models;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi> Create_CoinGeckoMarketRoi(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi> objectInfo = new JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi>
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi{},
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoMarketRoiPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoinGeckoMarketRoiSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] CoinGeckoMarketRoiPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[3];

            JsonPropertyInfoValues<decimal?> info0 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi)obj).Times,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi)obj).Times = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Times",
                JsonPropertyName = "times",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi).GetProperty("Times", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi)obj).Asset,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi)obj).Asset = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Asset",
                JsonPropertyName = "currency",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi).GetProperty("Asset", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            JsonPropertyInfoValues<decimal?> info2 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi)obj).Percentage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi)obj).Percentage = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Percentage",
                JsonPropertyName = "percentage",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi).GetProperty("Percentage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            return properties;
        }

        private void CoinGeckoMarketRoiSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_times);
            JsonSerializer.Serialize(writer, value.Times, NullableDecimal);
            writer.WriteString(PropName_currency, value.Asset);
            writer.WritePropertyName(PropName_percentage);
            JsonSerializer.Serialize(writer, value.Percentage, NullableDecimal);
            writer.WriteEndObject();
        }

        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]> CoinGeckoMarketRoiArray => _CoinGeckoMarketRoiArray ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]));

        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]> Create_CoinGeckoMarketRoiArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]> collectionInfo = new JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoMarketRoiArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoMarketRoiArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[] value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoMarketRoiSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNft> CoinGeckoNft => _CoinGeckoNft ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNft>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNft));

        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNft> Create_CoinGeckoNft(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoNft>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNft> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoNft> objectInfo = new JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoNft>
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoNft{},
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoNftPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNft).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoinGeckoNftSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNft>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore SYSLIB1224
