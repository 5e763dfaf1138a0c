namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <remarks>
        /// The value is <see langword="null"/> if the type info hasn't been created.
        /// </remarks>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]>? _CoinGeckoOhlcArray;

        /// <remarks>
        /// The value is <see langword="null"/> if the type info hasn't been created.
        /// </remarks>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform>? _CoinGeckoPlatform;

        /// <remarks>
        /// The value is <see langword="null"/> if the type info hasn't been created.
        /// </remarks>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]>? _CoinGeckoPlatformArray;

        /// <remarks>
        /// The value is <see langword="null"/> if the type info hasn't been created.
        /// </remarks>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoProject>? _CoinGeckoProject;

        /// <summary>
        /// Builds metadata for a single candle: it is read and written through CryptoExchange.Net's
        /// ArrayConverter, so one candle maps to a JSON array of values rather than a JSON object
        /// with named properties.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc> Create_CoinGeckoOhlc(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered on the options at runtime takes precedence over the generated
            // metadata; only when none is found is the built-in converter used.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc>? jsonTypeInfo))
            {
                // The trailing true lets ExpandConverter validate and expand the converter for
                // this type; value info, not object info, is used because the converter handles
                // the whole payload and no per-property metadata is needed.
                global::System.Text.Json.Serialization.JsonConverter customConverter = ExpandConverter(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc), new global::CryptoExchange.Net.Converters.SystemTextJson.ArrayConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc>(), options, true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc>(options, customConverter);
            }
            // Set on every path, including a runtime converter, so that the resulting type info
            // reports this context as the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Lazily cached: the first access asks Options for the type info and stores it, and later
        /// accesses reuse the stored instance. Two threads racing on first access can each resolve
        /// once, and either result is usable.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]> CoinGeckoOhlcArray => _CoinGeckoOhlcArray ?? (_CoinGeckoOhlcArray = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[])));

        /// <summary>
        /// Metadata for candle arrays; the elements are delegated to the per-candle info, so the
        /// array converter rule still applies to each element.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]> Create_CoinGeckoOhlcArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]> objectInfoValues = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoOhlcArraySerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc>(options, objectInfoValues);
                // A null value means no type-level number handling override; the options' own
                // setting applies.
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Fast-path writer used when the options allow it. It writes a null array as JSON null and
        /// an empty array as [].
        /// </summary>
        private void CoinGeckoOhlcArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }


            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                // Elements go through JsonSerializer with the candle type info rather than an
                // inline writer, because each candle needs the custom ArrayConverter and no
                // generated object handler exists for it.
                global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], CoinGeckoOhlc);
            }

            writer.WriteEndArray();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform> CoinGeckoPlatform => _CoinGeckoPlatform ?? (_CoinGeckoPlatform = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform)));

        /// <summary>
        /// Object metadata for a platform entry. The instance is built with the parameterless
        /// constructor and then filled property by property.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform> Create_CoinGeckoPlatform(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform> objectInfo = new()
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoPlatformPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CoinGeckoPlatformSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The order of this array fixes the property order used by the metadata; the fast-path
        /// handler below writes the same two properties in the same order.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoPlatformPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The size must match the number of properties filled below. Adding a property
            // requires updating the size, the handler and the JSON names together.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform)obj).DecimalPlaces,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform)obj).DecimalPlaces = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "DecimalPlaces",
                JsonPropertyName = "decimal_place",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform).GetProperty("DecimalPlaces", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
            };
            // No converter is given, so the converter for int? is resolved from the options.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info0);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform)obj).ContractAddress,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform)obj).ContractAddress = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ContractAddress",
                JsonPropertyName = "contract_address",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform).GetProperty("ContractAddress", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // ContractAddress is declared non-nullable, so these flags let the serializer report a
            // null when nullable annotations are respected.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Writes the two properties directly to avoid a metadata lookup for each member. A null
        /// platform becomes JSON null, and a null ContractAddress is written as a JSON null string
        /// value.
        /// </summary>
        private void CoinGeckoPlatformSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // The precomputed encoded property name avoids re-escaping the key on every write.
            writer.WritePropertyName(PropName_decimal_place);
            // DecimalPlaces goes through the nullable-int info so that null is written as JSON
            // null and a number is written as a JSON number.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.DecimalPlaces, NullableInt32);
            writer.WriteString(PropName_contract_address, value.ContractAddress);
            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]> CoinGeckoPlatformArray => _CoinGeckoPlatformArray ?? (_CoinGeckoPlatformArray = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[])));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]> Create_CoinGeckoPlatformArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]> objectInfoValues = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoPlatformArraySerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform>(options, objectInfoValues);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoPlatformArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }


            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                // Elements are written by calling the platform handler directly, skipping the
                // serializer dispatch used for candles; this works only because a platform needs
                // no custom converter.
                CoinGeckoPlatformSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoProject> CoinGeckoProject => _CoinGeckoProject ?? (_CoinGeckoProject = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoProject>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoProject)));

        /// <summary>
        /// Project metadata is built the same way as platform metadata, with a parameterless
        /// constructor and properties from CoinGeckoProjectPropInit.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoProject> Create_CoinGeckoProject(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoProject>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoProject>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoProject> objectInfo = new()
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoProject(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoProjectPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoProject).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CoinGeckoProjectSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoProject>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
