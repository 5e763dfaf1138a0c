#pragma warning disable CS0618
#pragma warning disable IL3050 // Calling members annotated with 'RequiresDynamicCodeAttribute' may break functionality when AOT compiling.
#pragma warning disable IL2026 // Calling members annotated with 'RequiresUnreferencedCodeAttribute' may break functionality when trimming application code.

namespace CoinGecko.Net.Converters
{
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;
    using global::System.Collections.Immutable;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper> Create_CoinGeckoGlobalDefiDataWrapper(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered on the options at runtime takes precedence over the generated
            // contract. When one is found, the object metadata below is skipped entirely and only
            // the resolver is stamped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper> objectInfo = new()
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoGlobalDefiDataWrapperPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Array.Empty<global::System.Type>()),
                    SerializeHandler = CoinGeckoGlobalDefiDataWrapperSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Null means no number handling is set at type level, so the options-wide setting
                // applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both paths, including when a runtime custom converter supplied the info, so
            // metadata resolved through this context always reports this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoGlobalDefiDataWrapperPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array size must equal the number of mapped properties. Adding a property to the
            // wrapper means growing this array and adding another entry to it.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info0 = new JsonPropertyInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiData>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper)obj).Data,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper)obj).Data = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Data",
                JsonPropertyName = "data",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper).GetProperty("Data", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiData), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            return properties;
        }
        private void CoinGeckoGlobalDefiDataWrapperSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper? value)
        {
            if (value is null)
            {
                // A null wrapper is written as a JSON null, so callers never see an empty object
                // standing in for a missing value.
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Only the property name is written before delegating. The nested handler writes the
            // value itself, so a null Data comes out as "data": null rather than dropping the
            // property.
            writer.WritePropertyName(PropName_data);
            CoinGeckoGlobalDefiDataSerializeHandler(writer, value.Data);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]> CoinGeckoGlobalDefiDataWrapperArray
        {
            // The contract is resolved once through the options and cached in the field.
            // Concurrent first calls may each resolve it, but they land on the same options-held
            // instance.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _CoinGeckoGlobalDefiDataWrapperArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]> Create_CoinGeckoGlobalDefiDataWrapperArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoGlobalDefiDataWrapperArraySerializeHandler
                };

                // No ObjectCreator is needed for arrays. The array converter builds the array
                // itself while reading, so only the fast-path serialize handler is supplied.
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void CoinGeckoGlobalDefiDataWrapperArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]? value)
        {
            if (value is null)
            {
                // A null array is written as JSON null, not as an empty array.
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                // Each element goes through the object handler, so a null entry becomes a JSON
                // null inside the array instead of being skipped. An empty array writes [].
                CoinGeckoGlobalDefiDataWrapperSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoImages> CoinGeckoImages
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _CoinGeckoImages ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoImages>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoImages> Create_CoinGeckoImages(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoImages>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoImages> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoImages> objectInfo = new()
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoImages(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoImagesPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Array.Empty<global::System.Type>()),
                    SerializeHandler = CoinGeckoImagesSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoImagesPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // There are four slots, one per image link. The index order matches the order of the
            // info entries below.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

            var info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoImages)obj).Thumb,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoImages)obj).Thumb = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Thumb",
                JsonPropertyName = "thumb",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages).GetProperty("Thumb", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoImages)obj).Small,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoImages)obj).Small = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Small",
                JsonPropertyName = "small",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages).GetProperty("Small", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoImages)obj).Small2,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoImages)obj).Small2 = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Small2",
                JsonPropertyName = "small_2x",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages).GetProperty("Small2", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoImages)obj).Large,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoImages)obj).Large = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Large",
                JsonPropertyName = "large",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages).GetProperty("Large", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            return properties;
        }
        /// <summary>
        /// This fast path writes every property unconditionally. It takes effect only when the
        /// options allow the serialize handler to be used in place of the metadata-driven
        /// converter.
        /// </summary>
        private void CoinGeckoImagesSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoImages? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Each WriteString call writes a JSON null when the string is null, so all four keys
            // are always present in the output. The key order here fixes the order in the written
            // object.
            writer.WriteString(PropName_thumb, value.Thumb);
            writer.WriteString(PropName_small, value.Small);
            // The C# name Small2 maps to the JSON key "small_2x". Renaming either side must keep
            // PropName_small_2x and the JsonPropertyName in the property metadata in agreement, or
            // reading and writing will use different keys.
            writer.WriteString(PropName_small_2x, value.Small2);
            writer.WriteString(PropName_large, value.Large);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoImages[]> CoinGeckoImagesArray
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _CoinGeckoImagesArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoImages[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages[]));
        }
    }
}
