using CoinGecko.Net.Objects.Models;
using System;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Cached after first access; the cast holds because Options resolves this type through
        /// this context's Create_CoinGeckoTrendingNftArray.
        /// </summary>
        public JsonTypeInfo<CoinGeckoTrendingNft[]> CoinGeckoTrendingNftArray
        {
            get
            {
                return _CoinGeckoTrendingNftArray ??= (JsonTypeInfo<CoinGeckoTrendingNft[]>)Options.GetTypeInfo(typeof(CoinGeckoTrendingNft[]));
            }
        }

        private JsonTypeInfo<CoinGeckoTrendingNft[]> Create_CoinGeckoTrendingNftArray(JsonSerializerOptions options)
        {
            // A converter registered at runtime on the options takes precedence; only when none
            // applies is the generated array metadata built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoTrendingNft[]>(options, out JsonTypeInfo<CoinGeckoTrendingNft[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<CoinGeckoTrendingNft[]> jsonCollectionInfoValues = new JsonCollectionInfoValues<CoinGeckoTrendingNft[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoTrendingNftArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, jsonCollectionInfoValues);
                // Null number handling leaves the options' own number handling in effect for this
                // type.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both paths so the returned metadata always records this context as its
            // resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes null for a null array, otherwise each element in index order through the element
        /// handler; an empty array yields [].
        /// </summary>
        private void CoinGeckoTrendingNftArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoTrendingNft[] value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                // Elements are written by the generated handler directly rather than through the
                // serializer, so per-element metadata lookups are skipped.
                CoinGeckoTrendingNftSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        public JsonTypeInfo<CoinGeckoTrendingNftData> CoinGeckoTrendingNftData
        {
            get
            {
                return _CoinGeckoTrendingNftData ??= (JsonTypeInfo<CoinGeckoTrendingNftData>)Options.GetTypeInfo(typeof(CoinGeckoTrendingNftData));
            }
        }

        /// <summary>
        /// Builds object metadata for CoinGeckoTrendingNftData using its parameterless constructor;
        /// a runtime custom converter, when present, is used instead.
        /// </summary>
        private JsonTypeInfo<CoinGeckoTrendingNftData> Create_CoinGeckoTrendingNftData(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter(options, out JsonTypeInfo<CoinGeckoTrendingNftData> jsonTypeInfo))
            {
                JsonObjectInfoValues<CoinGeckoTrendingNftData> objectInfo = new JsonObjectInfoValues<CoinGeckoTrendingNftData>
                {
                    ObjectCreator = () => new CoinGeckoTrendingNftData(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoTrendingNftDataPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(CoinGeckoTrendingNftData).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Array.Empty<Type>(), null),
                    SerializeHandler = CoinGeckoTrendingNftDataSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<CoinGeckoTrendingNftData>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds metadata for the five serialized properties; the array size has to match the
        /// number of entries filled in below.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoTrendingNftDataPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTrendingNftData),
                Converter = null,
                Getter = static obj => ((CoinGeckoTrendingNftData)obj).FloorPrice,
                Setter = static (obj, value) => ((CoinGeckoTrendingNftData)obj).FloorPrice = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FloorPrice",
                JsonPropertyName = "floor_price",
                AttributeProviderFactory = static () => typeof(CoinGeckoTrendingNftData).GetProperty("FloorPrice", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, typeof(string), Array.Empty<Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // The string properties are marked non-nullable for get and set; when the options
            // enforce nullable annotations, a null value read or written for them is rejected
            // instead of passed through.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTrendingNftData),
                Converter = null,
                Getter = static obj => ((CoinGeckoTrendingNftData)obj).FloorPriceInUsd24hPercentageChange,
                Setter = static (obj, value) => ((CoinGeckoTrendingNftData)obj).FloorPriceInUsd24hPercentageChange = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FloorPriceInUsd24hPercentageChange",
                JsonPropertyName = "floor_price_in_usd_24h_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoTrendingNftData).GetProperty("FloorPriceInUsd24hPercentageChange", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, typeof(decimal?), Array.Empty<Type>(), null),
            };
            // Unlike the string properties, the decimal? property keeps its default nullability,
            // so null is accepted in both directions.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<decimal?>(options, info1);

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTrendingNftData),
                Converter = null,
                Getter = static obj => ((CoinGeckoTrendingNftData)obj).H24Volume,
                Setter = static (obj, value) => ((CoinGeckoTrendingNftData)obj).H24Volume = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "H24Volume",
                JsonPropertyName = "h24_volume",
                AttributeProviderFactory = static () => typeof(CoinGeckoTrendingNftData).GetProperty("H24Volume", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, typeof(string), Array.Empty<Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTrendingNftData),
                Converter = null,
                Getter = static obj => ((CoinGeckoTrendingNftData)obj).H24AverageSalePrice,
                Setter = static (obj, value) => ((CoinGeckoTrendingNftData)obj).H24AverageSalePrice = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "H24AverageSalePrice",
                JsonPropertyName = "h24_average_sale_price",
                AttributeProviderFactory = static () => typeof(CoinGeckoTrendingNftData).GetProperty("H24AverageSalePrice", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, typeof(string), Array.Empty<Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTrendingNftData),
                Converter = null,
                Getter = static obj => ((CoinGeckoTrendingNftData)obj).Sparkline,
                Setter = static (obj, value) => ((CoinGeckoTrendingNftData)obj).Sparkline = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Sparkline",
                JsonPropertyName = "sparkline",
                AttributeProviderFactory = static () => typeof(CoinGeckoTrendingNftData).GetProperty("Sparkline", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, typeof(string), Array.Empty<Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Fast-path writer: a null instance is written as JSON null rather than an empty object.
        /// </summary>
        private void CoinGeckoTrendingNftDataSerializeHandler(Utf8JsonWriter writer, CoinGeckoTrendingNftData? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Properties are written in a fixed order matching the metadata array, each under its
            // snake_case JSON name; a null string is written as JSON null by
            // Utf8JsonWriter.WriteString.
            writer.WriteString(PropName_floor_price, value.FloorPrice);
            writer.WritePropertyName(PropName_floor_price_in_usd_24h_percentage_change);
            // The nullable decimal goes through the NullableDecimal metadata instead of a direct
            // writer call, so a null value is written as JSON null and a present value keeps its
            // decimal formatting.
            JsonSerializer.Serialize(writer, value.FloorPriceInUsd24hPercentageChange, NullableDecimal);
            writer.WriteString(PropName_h24_volume, value.H24Volume);
            writer.WriteString(PropName_h24_average_sale_price, value.H24AverageSalePrice);
            writer.WriteString(PropName_sparkline, value.Sparkline);

            writer.WriteEndObject();
        }

        public JsonTypeInfo<CoinGeckoTrendingNftData[]> CoinGeckoTrendingNftDataArray
        {
            get
            {
                return _CoinGeckoTrendingNftDataArray ??= (JsonTypeInfo<CoinGeckoTrendingNftData[]>)Options.GetTypeInfo(typeof(CoinGeckoTrendingNftData[]));
            }
        }

        /// <summary>
        /// Array metadata has no ObjectCreator, so this path supplies only the serialize handler.
        /// </summary>
        private JsonTypeInfo<CoinGeckoTrendingNftData[]> Create_CoinGeckoTrendingNftDataArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoTrendingNftData[]>(options, out JsonTypeInfo<CoinGeckoTrendingNftData[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<CoinGeckoTrendingNftData[]> jsonCollectionInfoValues = new JsonCollectionInfoValues<CoinGeckoTrendingNftData[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoTrendingNftDataArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, jsonCollectionInfoValues);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Same shape as the NFT array writer: null gives JSON null, otherwise elements are written
        /// in index order.
        /// </summary>
        private void CoinGeckoTrendingNftDataArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoTrendingNftData[] value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoTrendingNftDataSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Lazily cached metadata for CoinGeckoTrendingSearch, resolved through the options like
        /// the other accessors.
        /// </summary>
        public JsonTypeInfo<CoinGeckoTrendingSearch> CoinGeckoTrendingSearch
        {
            get
            {
                return _CoinGeckoTrendingSearch ??= (JsonTypeInfo<CoinGeckoTrendingSearch>)Options.GetTypeInfo(typeof(CoinGeckoTrendingSearch));
            }
        }
    }
}
