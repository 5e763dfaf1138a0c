#pragma warning disable CS0618
#pragma warning disable SYSLIB1220

#nullable disable

using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using CryptoExchange.Net.Converters.SystemTextJson;
using CoinGecko.Net.Objects.Models;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds the seven property descriptors for CoinGeckoStatusUpdate. The array is sized to
        /// exactly seven and each slot is filled by index, so adding or removing a property means
        /// changing the size and every later index together.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoStatusUpdatePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).Description,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).Description = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Description",
                JsonPropertyName = "description",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // A non-nullable string reference: when the options enforce nullable annotations,
            // writing or reading a null description raises an error instead of passing silently.
            property0.IsGetNullable = false;
            property0.IsSetNullable = false;
            properties[0] = property0;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).Category,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).Category = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Category",
                JsonPropertyName = "category",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate).GetProperty("Category", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            property1.IsGetNullable = false;
            property1.IsSetNullable = false;
            properties[1] = property1;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate),
                Converter = (global::System.Text.Json.Serialization.JsonConverter<global::System.DateTime>)ExpandConverter(typeof(global::System.DateTime), new global::CryptoExchange.Net.Converters.SystemTextJson.DateTimeConverter(), options, true),
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).CreatedAt,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).CreatedAt = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CreatedAt",
                JsonPropertyName = "created_at",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate).GetProperty("CreatedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.DateTime), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // DateTime is a value type, so no nullability flags are set for this property, unlike
            // the string properties.
            var property2 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTime>(options, info2);
            properties[2] = property2;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).User,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).User = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "User",
                JsonPropertyName = "user",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate).GetProperty("User", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property3 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            property3.IsGetNullable = false;
            property3.IsSetNullable = false;
            properties[3] = property3;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).UserTitle,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).UserTitle = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UserTitle",
                JsonPropertyName = "user_title",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate).GetProperty("UserTitle", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            var property4 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            property4.IsGetNullable = false;
            property4.IsSetNullable = false;
            properties[4] = property4;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).Pin,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).Pin = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Pin",
                JsonPropertyName = "pin",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate).GetProperty("Pin", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // bool is a value type, so no nullability flags are needed for pin.
            var property5 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info5);
            properties[5] = property5;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoProject>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).Project,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate)obj).Project = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Project",
                JsonPropertyName = "project",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate).GetProperty("Project", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoProject), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // No nullability flags are set for Project, so a null project object is accepted in
            // both directions even under strict nullable settings.
            var property6 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoProject>(options, info6);
            properties[6] = property6;

            return properties;
        }

        /// <summary>
        /// Lazily caches the array type info on first access. The ??= means concurrent first calls
        /// may each resolve it, but all go through Options.GetTypeInfo, which returns the same
        /// metadata for the options.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.13.11305")]
         public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]> CoinGeckoStatusUpdateArray
            => _CoinGeckoStatusUpdateArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]> Create_CoinGeckoStatusUpdateArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            // TryGetTypeInfoForRuntimeCustomConverter succeeds only when the options carry a
            // converter for CoinGeckoStatusUpdate[]; that converter then wins and none of the
            // array metadata below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]> jsonTypeInfo))
            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]>()
                {
                    // Arrays have no parameterless creator; the array converter builds the result
                    // itself, so ObjectCreator stays null.
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoStatusUpdateArraySerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }

            // Marks this context as the source of the metadata, so the options can tell its type
            // infos apart from ones produced by another resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.13.11305")]
        private void CoinGeckoStatusUpdateArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[] value)
        {
            // A null array is written as JSON null rather than an empty array; an empty array
            // gives "[]".
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                // A null element is passed on as is and written as null by the element type info.
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], CoinGeckoStatusUpdate);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Lazily cached type info for CoinGeckoTicker, resolved through the options in the same
        /// way as the status update array.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.13.11305")]
         public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTicker> CoinGeckoTicker
            => _CoinGeckoTicker ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTicker>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTicker));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTicker> Create_CoinGeckoTicker(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A runtime converter registered for CoinGeckoTicker in the options replaces this
            // metadata entirely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoTicker>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTicker> jsonTypeInfo))
            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoTicker>
                {
                    // Tickers are created through the parameterless constructor and then filled
                    // property by property, so any value a constructor would set must also be
                    // settable afterwards.
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoTicker(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoTickerPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTicker).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTicker>(options, info);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
