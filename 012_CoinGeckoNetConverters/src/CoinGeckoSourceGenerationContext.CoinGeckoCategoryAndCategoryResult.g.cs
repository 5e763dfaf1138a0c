using CoinGecko.Net.Objects.Models;
using CryptoExchange.Net;
using CryptoExchange.Net.Converters;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Runtime.CompilerServices;
using CryptoExchange.Net.Objects;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
        private JsonTypeInfo<CoinGeckoCategory> Create_CoinGeckoCategory(JsonSerializerOptions options)
        {
            // If the options carry a runtime converter for this type, that converter's metadata
            // wins and the generated creator and handlers below are never used.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoCategory>(options, out JsonTypeInfo<CoinGeckoCategory> jsonTypeInfo))
            {
                JsonObjectInfoValues<CoinGeckoCategory> objectInfo = new JsonObjectInfoValues<CoinGeckoCategory>
                {
                    ObjectCreator = () => new CoinGeckoCategory(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoCategoryPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(CoinGeckoCategory).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoinGeckoCategorySerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Numbers are read and written with the options-level default, so quoted numbers
                // are not accepted unless the options allow them.
                jsonTypeInfo.NumberHandling = default;
            }

            // Set on both paths so the returned metadata is always attributed to this context,
            // including when a runtime converter supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] CoinGeckoCategoryPropInit(JsonSerializerOptions options)
        {
            // The array size must equal the number of properties added below; adding a property
            // means growing this array and the serialize handler.
            var properties = new JsonPropertyInfo[2];
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCategory),
                Converter = null,
                Getter = static obj => ((CoinGeckoCategory)obj).CategoryId,
                Setter = static (obj, value) => ((CoinGeckoCategory)obj).CategoryId = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CategoryId",
                JsonPropertyName = "category_id",
                AttributeProviderFactory = static () => typeof(CoinGeckoCategory).GetProperty("CategoryId", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // The getter is marked non-nullable, so with nullable-reference enforcement enabled in
            // the options, serializing a null CategoryId is rejected instead of written as null.
            properties[0].IsGetNullable = false;
            // Likewise a JSON null for category_id is rejected on read when nullable enforcement
            // is on, because the setter stores the value with the null-forgiving operator.
            properties[0].IsSetNullable = false;
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCategory),
                Converter = null,
                Getter = static obj => ((CoinGeckoCategory)obj).Name,
                Setter = static (obj, value) => ((CoinGeckoCategory)obj).Name = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(CoinGeckoCategory).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            return properties;
        }
        private void CoinGeckoCategorySerializeHandler(Utf8JsonWriter writer, CoinGeckoCategory? value)
        {
            // A null element or null root is written as the JSON literal null rather than skipped,
            // so array positions are preserved.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // This fast path writes category_id and name in a fixed order and bypasses the
            // property metadata, so a rename in CoinGeckoCategoryPropInit must be mirrored here
            // and in the PropName fields.
            writer.WriteString(PropName_category_id, value.CategoryId);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Resolved through Options so the cached metadata matches the options this context is
        /// bound to; the cast holds because the resolver returns the array metadata for this exact
        /// type.
        /// </summary>
        public JsonTypeInfo<CoinGeckoCategory[]> CoinGeckoCategoryArray => _CoinGeckoCategoryArray ??= (JsonTypeInfo<CoinGeckoCategory[]>)Options.GetTypeInfo(typeof(CoinGeckoCategory[]));
        private JsonTypeInfo<CoinGeckoCategory[]> Create_CoinGeckoCategoryArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoCategory[]>(options, out JsonTypeInfo<CoinGeckoCategory[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<CoinGeckoCategory[]> collectionInfo = new JsonCollectionInfoValues<CoinGeckoCategory[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoCategoryArraySerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void CoinGeckoCategoryArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoCategory[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            // Elements go through the element handler directly, so an empty array writes [] and a
            // null element writes null.
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoCategorySerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<CoinGeckoCategoryResult> CoinGeckoCategoryResult => _CoinGeckoCategoryResult ??= (JsonTypeInfo<CoinGeckoCategoryResult>)Options.GetTypeInfo(typeof(CoinGeckoCategoryResult));
        private JsonTypeInfo<CoinGeckoCategoryResult> Create_CoinGeckoCategoryResult(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoCategoryResult>(options, out JsonTypeInfo<CoinGeckoCategoryResult> jsonTypeInfo))
            {
                JsonObjectInfoValues<CoinGeckoCategoryResult> objectInfo = new JsonObjectInfoValues<CoinGeckoCategoryResult>
                {
                    ObjectCreator = () => new CoinGeckoCategoryResult(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoCategoryResultPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(CoinGeckoCategoryResult).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoinGeckoCategoryResultSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static JsonPropertyInfo[] CoinGeckoCategoryResultPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCategoryResult),
                Converter = null,
                Getter = static obj => ((CoinGeckoCategoryResult)obj).Id,
                Setter = static (obj, value) => ((CoinGeckoCategoryResult)obj).Id = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = static () => typeof(CoinGeckoCategoryResult).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Same non-null rule as for the category record: a null Id fails when nullable
            // enforcement is on in the options.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoCategoryResult),
                Converter = null,
                Getter = static obj => ((CoinGeckoCategoryResult)obj).Name,
                Setter = static (obj, value) => ((CoinGeckoCategoryResult)obj).Name = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(CoinGeckoCategoryResult).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            return properties;
        }
        private void CoinGeckoCategoryResultSerializeHandler(Utf8JsonWriter writer, CoinGeckoCategoryResult? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Keys are written as id then name; keep these in step with the JsonPropertyName
            // values in CoinGeckoCategoryResultPropInit.
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteEndObject();
        }

        public JsonTypeInfo<CoinGeckoCategoryResult[]> CoinGeckoCategoryResultArray => _CoinGeckoCategoryResultArray ??= (JsonTypeInfo<CoinGeckoCategoryResult[]>)Options.GetTypeInfo(typeof(CoinGeckoCategoryResult[]));
        private JsonTypeInfo<CoinGeckoCategoryResult[]> Create_CoinGeckoCategoryResultArray(JsonSerializerOptions options)
        {
            // A runtime converter registered for the array type replaces this generated array
            // metadata and its handler.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoCategoryResult[]>(options, out JsonTypeInfo<CoinGeckoCategoryResult[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<CoinGeckoCategoryResult[]> collectionInfo = new JsonCollectionInfoValues<CoinGeckoCategoryResult[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoCategoryResultArraySerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void CoinGeckoCategoryResultArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoCategoryResult[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            // With an empty result list the loop never runs and the output is [].
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoCategoryResultSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Resolved and cached on first access like the other properties; its creation logic lives
        /// elsewhere in this partial class.
        /// </summary>
        public JsonTypeInfo<CoinGeckoCodeAddDel> CoinGeckoCodeAddDel => _CoinGeckoCodeAddDel ??= (JsonTypeInfo<CoinGeckoCodeAddDel>)Options.GetTypeInfo(typeof(CoinGeckoCodeAddDel));
    }
}
