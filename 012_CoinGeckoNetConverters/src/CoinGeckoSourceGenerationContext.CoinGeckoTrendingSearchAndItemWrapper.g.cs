using CoinGecko.Net.Objects.Models;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
        private JsonTypeInfo<CoinGeckoTrendingSearch> Create_CoinGeckoTrendingSearch(JsonSerializerOptions options)
        {
            // If the options carry a custom converter for this type, that converter's metadata
            // wins and the generated metadata below is skipped. A converter added at runtime
            // therefore overrides the handwritten serialize handler.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoTrendingSearch>(options, out JsonTypeInfo<CoinGeckoTrendingSearch> jsonTypeInfo))
            {
                JsonObjectInfoValues<CoinGeckoTrendingSearch> objectInfo = new JsonObjectInfoValues<CoinGeckoTrendingSearch>
                {
                    ObjectCreator = () => new CoinGeckoTrendingSearch(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (JsonSerializerContext _) => CoinGeckoTrendingSearchPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(CoinGeckoTrendingSearch).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CoinGeckoTrendingSearchSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<CoinGeckoTrendingSearch>(options, objectInfo);
                // Null means no per-type override: number handling falls back to whatever the
                // options specify.
                jsonTypeInfo.NumberHandling = null;
            }

            // Marks this context as the resolver that produced the metadata, whichever branch
            // supplied it. Callers can then tell which resolver owns the type info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The array order is the property order used when reading. Each JsonPropertyName here must
        /// match the PropName_ value written by the serialize handler, or reads and writes disagree
        /// on keys.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoTrendingSearchPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<ItemWrapper<CoinGeckoTrendingAsset>[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTrendingSearch),
                Converter = null,
                Getter = static (object obj) => ((CoinGeckoTrendingSearch)obj).Assets,
                Setter = static (object obj, ItemWrapper<CoinGeckoTrendingAsset>[] value) => ((CoinGeckoTrendingSearch)obj).Assets = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Assets",
                JsonPropertyName = "coins",
                AttributeProviderFactory = () => typeof(CoinGeckoTrendingSearch).GetProperty("Assets", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(ItemWrapper<CoinGeckoTrendingAsset>[]), global::System.Array.Empty<global::System.Type>(), null)
            });
            // Declared non-nullable. When the options respect nullable annotations, serializing a
            // null Assets or reading a JSON null into it throws instead of passing null through.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<CoinGeckoTrendingNft[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTrendingSearch),
                Converter = null,
                Getter = static (object obj) => ((CoinGeckoTrendingSearch)obj).Nfts,
                Setter = static (object obj, CoinGeckoTrendingNft[] value) => ((CoinGeckoTrendingSearch)obj).Nfts = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Nfts",
                JsonPropertyName = "nfts",
                AttributeProviderFactory = () => typeof(CoinGeckoTrendingSearch).GetProperty("Nfts", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(CoinGeckoTrendingNft[]), global::System.Array.Empty<global::System.Type>(), null)
            });
            // Same non-nullable rule as Assets, applied to "nfts".
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<CoinGeckoTrendingCategory[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGeckoTrendingSearch),
                Converter = null,
                Getter = static (object obj) => ((CoinGeckoTrendingSearch)obj).Categories,
                Setter = static (object obj, CoinGeckoTrendingCategory[] value) => ((CoinGeckoTrendingSearch)obj).Categories = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Categories",
                JsonPropertyName = "categories",
                AttributeProviderFactory = () => typeof(CoinGeckoTrendingSearch).GetProperty("Categories", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(CoinGeckoTrendingCategory[]), global::System.Array.Empty<global::System.Type>(), null)
            });
            // Same non-nullable rule as Assets, applied to "categories".
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }

        /// <summary>
        /// Fast-path writer that bypasses the property metadata. It always emits all three keys in
        /// the fixed order coins, nfts, categories. It never skips a key, even when the value held
        /// is null.
        /// </summary>
        private void CoinGeckoTrendingSearchSerializeHandler(Utf8JsonWriter writer, CoinGeckoTrendingSearch? value)
        {
            // A null object becomes the JSON literal null rather than an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartObject();
                // These keys must stay in step with the JsonPropertyName values in
                // CoinGeckoTrendingSearchPropInit. For example, renaming "coins" in only one place
                // produces output that this metadata cannot read back.
                writer.WritePropertyName(PropName_coins);
                ItemWrapperCoinGeckoTrendingAssetArraySerializeHandler(writer, value.Assets);
                writer.WritePropertyName(PropName_nfts);
                CoinGeckoTrendingNftArraySerializeHandler(writer, value.Nfts);
                writer.WritePropertyName(PropName_categories);
                CoinGeckoTrendingCategoryArraySerializeHandler(writer, value.Categories);
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Resolved once through the options and then cached in the field. Later reads return the
        /// same instance without another lookup.
        /// </summary>
        public JsonTypeInfo<CoinGeckoTrendingSearch[]> CoinGeckoTrendingSearchArray => _CoinGeckoTrendingSearchArray ?? (_CoinGeckoTrendingSearchArray = (JsonTypeInfo<CoinGeckoTrendingSearch[]>)Options.GetTypeInfo(typeof(CoinGeckoTrendingSearch[])));

        private JsonTypeInfo<CoinGeckoTrendingSearch[]> Create_CoinGeckoTrendingSearchArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoTrendingSearch[]>(options, out JsonTypeInfo<CoinGeckoTrendingSearch[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<CoinGeckoTrendingSearch[]> collectionInfo = new JsonCollectionInfoValues<CoinGeckoTrendingSearch[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoTrendingSearchArraySerializeHandler
                };

                // Element metadata for CoinGeckoTrendingSearch comes from the same options. A
                // custom converter registered for the element type therefore still applies inside
                // arrays.
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<CoinGeckoTrendingSearch>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// A null array becomes JSON null. A null element goes through the element handler, which
        /// writes null, so for example [obj, null] serializes as [{...},null].
        /// </summary>
        private void CoinGeckoTrendingSearchArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoTrendingSearch?[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoTrendingSearchSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Cached after the first lookup, like CoinGeckoTrendingSearchArray.
        /// </summary>
        public JsonTypeInfo<ItemWrapper<CoinGeckoTrendingAsset>> ItemWrapperCoinGeckoTrendingAsset => _ItemWrapperCoinGeckoTrendingAsset ?? (_ItemWrapperCoinGeckoTrendingAsset = (JsonTypeInfo<ItemWrapper<CoinGeckoTrendingAsset>>)Options.GetTypeInfo(typeof(ItemWrapper<CoinGeckoTrendingAsset>)));

        /// <summary>
        /// Metadata for the wrapper that nests each trending coin under an "item" key, matching the
        /// shape of the coins array.
        /// </summary>
        private JsonTypeInfo<ItemWrapper<CoinGeckoTrendingAsset>> Create_ItemWrapperCoinGeckoTrendingAsset(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<ItemWrapper<CoinGeckoTrendingAsset>>(options, out JsonTypeInfo<ItemWrapper<CoinGeckoTrendingAsset>> jsonTypeInfo))
            {
                JsonObjectInfoValues<ItemWrapper<CoinGeckoTrendingAsset>> objectInfo = new JsonObjectInfoValues<ItemWrapper<CoinGeckoTrendingAsset>>
                {
                    ObjectCreator = () => new ItemWrapper<CoinGeckoTrendingAsset>(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (JsonSerializerContext _) => ItemWrapperCoinGeckoTrendingAssetPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(ItemWrapper<CoinGeckoTrendingAsset>).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ItemWrapperCoinGeckoTrendingAssetSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<ItemWrapper<CoinGeckoTrendingAsset>>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The wrapper has exactly one property. Any other keys in the wrapper object are not
        /// mapped, so how they are treated depends on the unmapped-member setting in the options.
        /// </summary>
        private static JsonPropertyInfo[] ItemWrapperCoinGeckoTrendingAssetPropInit(JsonSerializerOptions options)
        {
            return
            [
                JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<CoinGeckoTrendingAsset>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(ItemWrapper<CoinGeckoTrendingAsset>),
                    Converter = null,
                    Getter = static (object obj) => ((ItemWrapper<CoinGeckoTrendingAsset>)obj).Item,
                    Setter = static (object obj, CoinGeckoTrendingAsset value) => ((ItemWrapper<CoinGeckoTrendingAsset>)obj).Item = value,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = "Item",
                    JsonPropertyName = "item",
                    AttributeProviderFactory = () => typeof(ItemWrapper<CoinGeckoTrendingAsset>).GetProperty("Item", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(CoinGeckoTrendingAsset), global::System.Array.Empty<global::System.Type>(), null)
                })
            ];
        }
    }
}
