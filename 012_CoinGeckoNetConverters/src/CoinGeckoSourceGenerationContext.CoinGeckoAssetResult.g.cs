#pragma warning disable CS0162
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Text.Json;
using global::System.Text.Json.Nodes;
using global::System.Text.Json.Serialization;
using global::System.Text.Json.Serialization.Metadata;

using global::CoinGecko.Net.Objects.Models;

#nullable enable
namespace CoinGecko.Net.Converters
{
    partial class CoinGeckoSourceGenerationContext
    {
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult> Create_CoinGeckoAssetResult(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult> objectInfo = new()
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoAssetResultPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetResult).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoinGeckoAssetResultSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] CoinGeckoAssetResultPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[7];

            var info0 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).Id,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetResult).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).Name,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetResult).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).ApiSymbol,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).ApiSymbol = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ApiSymbol",
                JsonPropertyName = "api_symbol",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetResult).GetProperty("ApiSymbol", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).Symbol,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).Symbol = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Symbol",
                JsonPropertyName = "symbol",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetResult).GetProperty("Symbol", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new JsonPropertyInfoValues<global::System.Int32?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).MarketCapRank,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).MarketCapRank = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MarketCapRank",
                JsonPropertyName = "market_cap_rank",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetResult).GetProperty("MarketCapRank", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Int32?), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).ThumbnailImage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).ThumbnailImage = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ThumbnailImage",
                JsonPropertyName = "thumb",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetResult).GetProperty("ThumbnailImage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            var info6 = new JsonPropertyInfoValues<global::System.String?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).LargeImage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult)obj).LargeImage = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LargeImage",
                JsonPropertyName = "large",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetResult).GetProperty("LargeImage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);

            return properties;
        }

        private void CoinGeckoAssetResultSerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_api_symbol, value.ApiSymbol);
            writer.WriteString(PropName_symbol, value.Symbol);
            writer.WritePropertyName(PropName_market_cap_rank);
            JsonSerializer.Serialize(writer, value.MarketCapRank, NullableInt32);

            writer.WriteString(PropName_thumb, value.ThumbnailImage);
            writer.WriteString(PropName_large, value.LargeImage);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]> CoinGeckoAssetResultArray
        {
            get => _CoinGeckoAssetResultArray ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]));
        }

        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]> Create_CoinGeckoAssetResultArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]>? jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]> arrayInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoAssetResultArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, arrayInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoAssetResultArraySerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoAssetResultSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCategory> CoinGeckoCategory
        {
            get => _CoinGeckoCategory ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCategory>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategory));
        }
    }
}
