namespace CoinGecko.Net.Converters
{
    // Each attribute makes the source generator emit metadata for that type, and only registered
    // types, plus types reachable from them, can be handled without reflection. A response type
    // used with this context but not listed here fails at runtime when reflection is unavailable.
    [System.Text.Json.Serialization.JsonSerializable(typeof(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, decimal?>>))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(System.Collections.Generic.IDictionary<string, object>))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.ItemWrapper<CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset>))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoApiUsage[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoAsset[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetDetails[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetExchange[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetHistory[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoMarketDataBasic[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetPlatform[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoCategory[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoCodeAddDel[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoCompanyHolding[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoDerivative[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchange[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeRates[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeRate[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoGlobalDataWrapper[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoGlobalData[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiData[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoImages[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoLinks[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoListItem[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoMarket[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoMarketChart[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoMarketChartValue[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoMarketData[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoMarketDataCategory[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoNft[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoNftValue[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoNftDate[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoPublicInterestStats[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoCategoryResult[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoNftResult[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoProject[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoTicker[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoTickers[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoTrendingSearch[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoTrendingNft[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoTrendingNftData[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategory[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategoryData[]))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(string))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(int?))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(int))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(long?))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(long))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(decimal?))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(decimal))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(System.DateTime))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(System.DateTime?))]
    internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Lazily resolved through Options so the same cached instance is returned for this
        // context's options; the first call triggers Create_CoinGeckoSearchResult.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult> CoinGeckoSearchResult =>
            _CoinGeckoSearchResult ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult> Create_CoinGeckoSearchResult(global::System.Text.Json.JsonSerializerOptions options)
        {
            // TryGetTypeInfoForRuntimeCustomConverter lets a converter registered on the options
            // at runtime take precedence over this precomputed metadata. Only when none applies is
            // the object contract below built, so removing the check would silently bypass user
            // converters.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult>()
                {
                    // Deserialization uses the parameterless constructor and then assigns each
                    // property through its setter, so the model must keep an accessible default
                    // constructor.
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoSearchResultPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoinGeckoSearchResultSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // Null number handling means the property-level and options-level settings decide
                // how numbers in this type are read and written; setting a value here would
                // override them for every member.
                jsonTypeInfo.NumberHandling = null;
            }

            // The resolver is stamped on the result whether it came from a runtime converter or
            // from the metadata built here, so System.Text.Json can tell that this context
            // produced the type info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoSearchResultPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array length must equal the number of property infos filled in below; each index
            // is assigned exactly once, and the order here is the order the serializer sees the
            // members.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Assets,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Assets = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Assets",
                JsonPropertyName = "coins",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult).GetProperty("Assets", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Marking both get and set as non-nullable records that the members are declared
            // non-nullable. When the options ask to respect nullable annotations, reading a JSON
            // null into these arrays can then be rejected instead of stored.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Exchanges,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Exchanges = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Exchanges",
                JsonPropertyName = "exchanges",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult).GetProperty("Exchanges", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoCategoryResult[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Categories,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Categories = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Categories",
                JsonPropertyName = "categories",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult).GetProperty("Categories", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategoryResult[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Nfts,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Nfts = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Nfts",
                JsonPropertyName = "nfts",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult).GetProperty("Nfts", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            // Icos is carried as plain strings rather than a model type, so its elements are
            // serialized with the string array handler.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Icos,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult)obj).Icos = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Icos",
                JsonPropertyName = "icos",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult).GetProperty("Icos", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            return properties;
        }

        // Fast-path writer used when the options allow it; it writes straight to the
        // Utf8JsonWriter with pre-encoded property names instead of going through the generic
        // metadata-driven path.
        private void CoinGeckoSearchResultSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult? value)
        {
            // A null instance becomes a JSON null literal, which also covers null elements inside
            // a CoinGeckoSearchResult array.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Object framing must wrap all property writes; every WritePropertyName is paired with
            // exactly one value write, or the writer is left in an invalid state.
            writer.WriteStartObject();

            writer.WritePropertyName(PropName_coins);
            // Each property is written unconditionally in declaration order, and the "!" only
            // silences nullability analysis. A null array reaches the array handler, which writes
            // a JSON null rather than skipping the property, so the output always carries all five
            // keys.
            CoinGeckoAssetResultArraySerializeHandler(writer, value.Assets!);
            writer.WritePropertyName(PropName_exchanges);
            CoinGeckoExchangeResultArraySerializeHandler(writer, value.Exchanges!);
            writer.WritePropertyName(PropName_categories);
            CoinGeckoCategoryResultArraySerializeHandler(writer, value.Categories!);
            writer.WritePropertyName(PropName_nfts);
            CoinGeckoNftResultArraySerializeHandler(writer, value.Nfts!);
            writer.WritePropertyName(PropName_icos);
            StringArraySerializeHandler(writer, value.Icos!);

            writer.WriteEndObject();
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]> CoinGeckoSearchResultArray =>
            _CoinGeckoSearchResultArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]> Create_CoinGeckoSearchResultArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]>
                {
                    // Arrays have no creator delegate; the library buffers the elements and builds
                    // the array once the JSON array ends, since the length is not known in
                    // advance.
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoSearchResultArraySerializeHandler
                };

                // Element metadata for CoinGeckoSearchResult is resolved from the same options, so
                // per-element handling, including any runtime converter for the element type,
                // follows that type's own info.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void CoinGeckoSearchResultArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Elements are written in index order, and an empty array yields just "[]". A null
            // element is written as null by the element handler.
            for (int i = 0;i < value.Length; i++)
            {
                CoinGeckoSearchResultSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate> CoinGeckoStatusUpdate =>
            _CoinGeckoStatusUpdate ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate> Create_CoinGeckoStatusUpdate(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate>()
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoStatusUpdatePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
