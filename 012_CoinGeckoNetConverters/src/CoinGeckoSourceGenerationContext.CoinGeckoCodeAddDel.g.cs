using System.CodeDom.Compiler;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using CoinGecko.Net.Objects.Models;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<CoinGeckoCodeAddDel> Create_CoinGeckoCodeAddDel(JsonSerializerOptions options)
        {
            // A converter registered at runtime for this type in the options takes precedence; in
            // that case the generated object metadata is skipped and the converter's type info is
            // used as is.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoCodeAddDel>(options, out JsonTypeInfo<CoinGeckoCodeAddDel> jsonTypeInfo))
            {
                // Metadata for a type with a public parameterless constructor: deserialization
                // creates the instance with ObjectCreator and then fills each property through its
                // setter, so no constructor-parameter metadata is supplied.
                JsonObjectInfoValues<CoinGeckoCodeAddDel> objectInfo = new JsonObjectInfoValues<CoinGeckoCodeAddDel>
                {
                    ObjectCreator = () => new CoinGeckoCodeAddDel(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (JsonSerializerContext _) => CoinGeckoCodeAddDelPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(CoinGeckoCodeAddDel).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Array.Empty<Type>(), null),
                    SerializeHandler = CoinGeckoCodeAddDelSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both paths so the returned type info is attributed to this context, whether
            // it came from a runtime converter or from the generated metadata.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] CoinGeckoCodeAddDelPropInit(JsonSerializerOptions options)
        {
            // Array size must match the number of property blocks filled below; adding a JSON
            // member means growing this and adding another index.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];
            // Both members are nullable ints, so a missing or null "additions" or "deletions" in
            // the JSON leaves the property null instead of zero.
            JsonPropertyInfoValues<int?> info0 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCodeAddDel),
                Converter = null,
                Getter = (object obj) => ((CoinGeckoCodeAddDel)obj).Additions,
                Setter = delegate(object obj, int? value)
                {
                    ((CoinGeckoCodeAddDel)obj).Additions = value;
                },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Additions",
                JsonPropertyName = "additions",
                AttributeProviderFactory = () => typeof(CoinGeckoCodeAddDel).GetProperty("Additions", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), Array.Empty<Type>(), null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            JsonPropertyInfoValues<int?> info1 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCodeAddDel),
                Converter = null,
                Getter = (object obj) => ((CoinGeckoCodeAddDel)obj).Deletions,
                Setter = delegate(object obj, int? value)
                {
                    ((CoinGeckoCodeAddDel)obj).Deletions = value;
                },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Deletions",
                JsonPropertyName = "deletions",
                AttributeProviderFactory = () => typeof(CoinGeckoCodeAddDel).GetProperty("Deletions", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, typeof(int?), Array.Empty<Type>(), null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            return properties;
        }

        /// <summary>
        /// Fast-path writer used when the options allow it; it writes the fixed camel-case names
        /// directly and skips the property metadata built above.
        /// </summary>
        private void CoinGeckoCodeAddDelSerializeHandler(Utf8JsonWriter writer, CoinGeckoCodeAddDel? value)
        {
            // A null record is written as a JSON null, which also covers null elements inside an
            // array of these records.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_additions);
            // Each value goes through the nullable int type info, so a null count is written as a
            // JSON null rather than being omitted.
            JsonSerializer.Serialize(writer, value.Additions, NullableInt32);
            writer.WritePropertyName(PropName_deletions);
            JsonSerializer.Serialize(writer, value.Deletions, NullableInt32);
            writer.WriteEndObject();
        }

        public JsonTypeInfo<CoinGeckoCodeAddDel[]> CoinGeckoCodeAddDelArray
        {
            get
            {
                // Lazily resolved through the options on first access, so the options' resolution
                // path, including any runtime converter, is honored; concurrent first calls may
                // resolve more than once, but each call stores a type info.
                if (_CoinGeckoCodeAddDelArray == null)
                {
                    _CoinGeckoCodeAddDelArray = (JsonTypeInfo<CoinGeckoCodeAddDel[]>)Options.GetTypeInfo(typeof(CoinGeckoCodeAddDel[]));
                }
                return _CoinGeckoCodeAddDelArray;
            }
        }

        private JsonTypeInfo<CoinGeckoCodeAddDel[]> Create_CoinGeckoCodeAddDelArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoCodeAddDel[]>(options, out JsonTypeInfo<CoinGeckoCodeAddDel[]> jsonTypeInfo))
            {
                // ObjectCreator is null because arrays are built by the array metadata from the
                // collected elements rather than by adding to a created instance.
                JsonCollectionInfoValues<CoinGeckoCodeAddDel[]> collectionInfo = new JsonCollectionInfoValues<CoinGeckoCodeAddDel[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoCodeAddDelArraySerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoCodeAddDelArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoCodeAddDel[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            // An empty array yields "[]"; a null array yields null.
            for (int i = 0; i < value.Length; i++)
            {
                // Elements are written with the element fast path directly, bypassing any runtime
                // converter registered for the element type.
                CoinGeckoCodeAddDelSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        public JsonTypeInfo<CoinGeckoCommunityData> CoinGeckoCommunityData
        {
            get
            {
                if (_CoinGeckoCommunityData == null)
                {
                    _CoinGeckoCommunityData = (JsonTypeInfo<CoinGeckoCommunityData>)Options.GetTypeInfo(typeof(CoinGeckoCommunityData));
                }
                return _CoinGeckoCommunityData;
            }
        }

        private JsonTypeInfo<CoinGeckoCommunityData> Create_CoinGeckoCommunityData(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoCommunityData>(options, out JsonTypeInfo<CoinGeckoCommunityData> jsonTypeInfo))
            {
                // Same pattern as the code-change record: parameterless construction, then
                // property setters.
                JsonObjectInfoValues<CoinGeckoCommunityData> objectInfo = new JsonObjectInfoValues<CoinGeckoCommunityData>
                {
                    ObjectCreator = () => new CoinGeckoCommunityData(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (JsonSerializerContext _) => CoinGeckoCommunityDataPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(CoinGeckoCommunityData).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Array.Empty<Type>(), null),
                    SerializeHandler = CoinGeckoCommunityDataSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
