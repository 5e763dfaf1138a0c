using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using CoinGecko.Net.Objects.Models;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds reflection-free metadata for the four CoinGeckoProject properties. The array size
        /// must equal the number of entries filled in below, or creation fails on an unset slot.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoProjectPropInit(JsonSerializerOptions options)
        {
            // Four slots, one per property: type, id, name, image.
            var properties = new JsonPropertyInfo[4];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoProject),
                Converter = null,
                Getter = static obj => ((CoinGeckoProject)obj).Type,
                Setter = static (obj, value) => ((CoinGeckoProject)obj).Type = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Type",
                JsonPropertyName = "type",
                AttributeProviderFactory = static () => typeof(CoinGeckoProject).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Type is marked non-nullable for both reading and writing, so when the options
            // enforce nullable annotations a JSON null for "type" is rejected instead of stored.
            // The same rule applies to Id and Name below.
            properties[0].IsGetNullable = false;
            // The setter's null-forgiving operator only silences the compiler warning. This flag
            // is what actually keeps null out under enforced annotations.
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoProject),
                Converter = null,
                Getter = static obj => ((CoinGeckoProject)obj).Id,
                Setter = static (obj, value) => ((CoinGeckoProject)obj).Id = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = static () => typeof(CoinGeckoProject).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoProject),
                Converter = null,
                Getter = static obj => ((CoinGeckoProject)obj).Name,
                Setter = static (obj, value) => ((CoinGeckoProject)obj).Name = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(CoinGeckoProject).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<CoinGeckoImages>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoProject),
                Converter = null,
                Getter = static obj => ((CoinGeckoProject)obj).Image,
                Setter = static (obj, value) => ((CoinGeckoProject)obj).Image = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Image",
                JsonPropertyName = "image",
                AttributeProviderFactory = static () => typeof(CoinGeckoProject).GetProperty("Image", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoImages), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Image gets no nullability flags, so a JSON null for "image" is accepted and stored
            // even when annotations are enforced.
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            return properties;
        }

        /// <summary>
        /// This fast path writes the four properties in a fixed order and always writes every key,
        /// including null ones. Any ignore conditions or naming policy must already agree with this
        /// output, or the path must not be used.
        /// </summary>
        private void CoinGeckoProjectSerializeHandler(Utf8JsonWriter writer, CoinGeckoProject? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // WriteString with a null string writes a JSON null, so an unset Type still produces
            // the "type" key.
            writer.WriteString(PropName_type, value.Type);
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            // Image is written through its own handler rather than WriteString, so a null Image
            // becomes a JSON null value under "image".
            writer.WritePropertyName(PropName_image);
            CoinGeckoImagesSerializeHandler(writer, value.Image);

            writer.WriteEndObject();
        }

        /// <summary>
        /// The ??= cache is not locked, so two threads may each build the type info once. Either
        /// result is equivalent, and later reads reuse the stored one.
        /// </summary>
        public JsonTypeInfo<CoinGeckoProject[]> CoinGeckoProjectArray => _CoinGeckoProjectArray ??= (JsonTypeInfo<CoinGeckoProject[]>)Options.GetTypeInfo(typeof(CoinGeckoProject[]))!;

        private JsonTypeInfo<CoinGeckoProject[]> Create_CoinGeckoProjectArray(JsonSerializerOptions options)
        {
            // A converter for this array type registered in the options wins over the metadata
            // built here. In that case nothing below runs and only the resolver is attached.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoProject[]>(options, out JsonTypeInfo<CoinGeckoProject[]> jsonTypeInfo))
            {
                // ObjectCreator is null because arrays cannot be filled in place. The library
                // collects the elements and creates the array itself when reading.
                var objectInfo = new JsonCollectionInfoValues<CoinGeckoProject[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoProjectArraySerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, objectInfo);
                // Default number handling means numbers must appear as JSON numbers. Quoted
                // numeric strings are not accepted unless an inner property overrides this.
                jsonTypeInfo.NumberHandling = default;
            }

            // This is set on both paths so the type info reports this context as its source, even
            // when a custom converter supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoProjectArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoProject[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Elements are written in array order. A null element is written as a JSON null by the
            // element handler, so the output length always equals value.Length.
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoProjectSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        public JsonTypeInfo<CoinGeckoPublicInterestStats> CoinGeckoPublicInterestStats => _CoinGeckoPublicInterestStats ??= (JsonTypeInfo<CoinGeckoPublicInterestStats>)Options.GetTypeInfo(typeof(CoinGeckoPublicInterestStats))!;

        /// <summary>
        /// Same pattern as the project array. A registered converter replaces this metadata, and
        /// otherwise the object is created with the parameterless constructor and filled through
        /// setters.
        /// </summary>
        private JsonTypeInfo<CoinGeckoPublicInterestStats> Create_CoinGeckoPublicInterestStats(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoPublicInterestStats>(options, out JsonTypeInfo<CoinGeckoPublicInterestStats> jsonTypeInfo))
            {
                // The property initializer captures the options passed to this method, so the
                // property metadata is built against the same options as the object metadata.
                var objectInfo = new JsonObjectInfoValues<CoinGeckoPublicInterestStats>
                {
                    ObjectCreator = static () => new CoinGeckoPublicInterestStats(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoPublicInterestStatsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(CoinGeckoPublicInterestStats).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CoinGeckoPublicInterestStatsSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Both properties are nullable ints, so missing or null JSON values leave them null rather
        /// than failing the read.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoPublicInterestStatsPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];

            var info0 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoPublicInterestStats),
                Converter = null,
                Getter = static obj => ((CoinGeckoPublicInterestStats)obj).AlexaRank,
                Setter = static (obj, value) => ((CoinGeckoPublicInterestStats)obj).AlexaRank = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AlexaRank",
                JsonPropertyName = "alexa_rank",
                AttributeProviderFactory = static () => typeof(CoinGeckoPublicInterestStats).GetProperty("AlexaRank", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
            };

            // No nullability flags are set here, since int? already allows null.
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoPublicInterestStats),
                Converter = null,
                Getter = static obj => ((CoinGeckoPublicInterestStats)obj).BingMatches,
                Setter = static (obj, value) => ((CoinGeckoPublicInterestStats)obj).BingMatches = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "BingMatches",
                JsonPropertyName = "bing_matches",
                AttributeProviderFactory = static () => typeof(CoinGeckoPublicInterestStats).GetProperty("BingMatches", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            return properties;
        }

        /// <summary>
        /// Writes an empty-valued object as two null keys rather than "{}". A null stats reference
        /// as a whole is written as a JSON null.
        /// </summary>
        private void CoinGeckoPublicInterestStatsSerializeHandler(Utf8JsonWriter writer, CoinGeckoPublicInterestStats? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_alexa_rank);
            // Writing goes through the NullableInt32 metadata rather than WriteNumber, so a null
            // AlexaRank becomes a JSON null and the nullable-int rules from the options still
            // apply.
            JsonSerializer.Serialize(writer, value.AlexaRank, NullableInt32);
            writer.WritePropertyName(PropName_bing_matches);
            // Same as above for BingMatches. Both keys are always present in the output, whether
            // or not they have values.
            JsonSerializer.Serialize(writer, value.BingMatches, NullableInt32);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Cached lookup of the array metadata through the options, so it goes through the same
        /// resolver chain as any other request for this type.
        /// </summary>
        public JsonTypeInfo<CoinGeckoPublicInterestStats[]> CoinGeckoPublicInterestStatsArray => _CoinGeckoPublicInterestStatsArray ??= (JsonTypeInfo<CoinGeckoPublicInterestStats[]>)Options.GetTypeInfo(typeof(CoinGeckoPublicInterestStats[]))!;

        private JsonTypeInfo<CoinGeckoPublicInterestStats[]> Create_CoinGeckoPublicInterestStatsArray(JsonSerializerOptions options)
        {
            // As with the project array, a converter in the options takes precedence over the
            // generated array metadata.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoPublicInterestStats[]>(options, out JsonTypeInfo<CoinGeckoPublicInterestStats[]> jsonTypeInfo))
            {
                var objectInfo = new JsonCollectionInfoValues<CoinGeckoPublicInterestStats[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoPublicInterestStatsArraySerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoPublicInterestStatsArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoPublicInterestStats[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Null elements are written as JSON nulls, so positions in the array are kept.
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoPublicInterestStatsSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
    }
}
