#pragma warning disable CS0612, CS0618, CS1591, SYSLIB1220, SYSLIB1222

namespace CoinGecko.Net.Converters
{
    // Only the types listed in these attributes, and the types reachable from their members, get
    // metadata from this context. Reading a type outside that set through this context fails
    // instead of falling back to reflection. Both the array and the element type are covered for
    // each model listed as an array.
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, decimal?>>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.IDictionary<string, object>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.ItemWrapper<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAsset[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetDetails[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetExchange[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetHistory[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketDataBasic[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetPlatform[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategory[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCodeAddDel[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyHolding[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivative[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRates[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRate[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDataWrapper[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarket[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketChart[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketChartValue[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketDataCategory[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNft[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDate[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPublicInterestStats[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategoryResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoProject[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTicker[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTickers[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingSearch[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNft[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNftData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategory[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategoryData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(string))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(int?))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(int))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(long?))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(long))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(decimal?))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(decimal))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.DateTime))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.DateTime?))]
    internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData> _CoinGeckoMarketData;
        // The first read resolves through Options.GetTypeInfo, which makes the options read-only.
        // Any later attempt to change them throws. The result is kept in the field, so later reads
        // skip the lookup.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData> CoinGeckoMarketData => _CoinGeckoMarketData ?? (_CoinGeckoMarketData = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData)));

        // Builds the metadata for CoinGeckoMarketData against the given options. The options are
        // captured by the property initializer, so the type info belongs to that options instance.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData> Create_CoinGeckoMarketData(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter for CoinGeckoMarketData registered on the options at runtime takes
            // precedence. When one is found, its type info is used as is and none of the object
            // metadata below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData> jsonTypeInfo))
            {
                // Reading always starts from the parameterless constructor, because no
                // parameterized creator is given. Properties are assigned after construction, so
                // the model must keep a usable parameterless constructor. The property list is
                // built through CoinGeckoMarketDataPropInit only when the metadata is first
                // configured, using the same options passed in here. The constructor is looked up
                // by reflection only if its attribute provider is asked for. With no serialize
                // handler, writing goes through the per-property metadata rather than a dedicated
                // fast path.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData> objectInfo = new()
                {
                    ObjectCreator = () => new global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoMarketDataPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null
                };

                // Combines the creator and initializer delegates with the options into a single
                // object metadata instance for CoinGeckoMarketData.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData>(options, objectInfo);
                // Null leaves number handling to whatever the options specify, such as whether
                // quoted numbers are accepted. Setting a value here would override the options for
                // this type only.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both branches, including type info that came from a runtime converter, so the
            // returned metadata always names this context as the resolver it came from.
            jsonTypeInfo.OriginatingResolver = this;
            // The same instance is returned whether it came from a runtime converter or from the
            // object metadata.
            return jsonTypeInfo;
        }
    }
}
