/*
 * Declares a System.Text.Json source-generation context, whose generator fills in this empty
 * partial class at compile time with serialization metadata for every type named in the
 * attributes. Code that passes this context, or one of its type-info properties, to the serializer
 * reads and writes these CoinGecko models and primitives without runtime reflection. Types
 * reachable through the listed types' properties get metadata too. A type that is neither listed
 * nor reachable has no entry, so this context cannot handle it. Being internal, the context is
 * visible only inside this assembly.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using CoinGecko.Net.Objects.Models;

namespace CoinGecko.Net.Converters
{
    // Each attribute adds one root type, and attribute order does not matter. Registering an
    // array, such as CoinGeckoAsset[], also gives the generator the element type, so one entry
    // covers both array and single-object responses. The nested dictionary maps a string key to a
    // second map of string keys and nullable decimals. Its null entries stay null instead of
    // becoming zero. Values in IDictionary<string, object> are deserialized as JsonElement. The
    // listed primitives and their nullable forms let bare top-level values be handled directly.
    [JsonSerializable(typeof(Dictionary<string, Dictionary<string, decimal?>>))]
    [JsonSerializable(typeof(IDictionary<string, object>))]
    [JsonSerializable(typeof(ItemWrapper<CoinGeckoTrendingAsset>))]
    [JsonSerializable(typeof(CoinGeckoApiUsage[]))]
    [JsonSerializable(typeof(CoinGeckoAsset[]))]
    [JsonSerializable(typeof(CoinGeckoAssetDetails[]))]
    [JsonSerializable(typeof(CoinGeckoAssetExchange[]))]
    [JsonSerializable(typeof(CoinGeckoAssetHistory[]))]
    [JsonSerializable(typeof(CoinGeckoMarketDataBasic[]))]
    [JsonSerializable(typeof(CoinGeckoAssetPlatform[]))]
    [JsonSerializable(typeof(CoinGeckoCategory[]))]
    [JsonSerializable(typeof(CoinGeckoCodeAddDel[]))]
    [JsonSerializable(typeof(CoinGeckoCommunityData[]))]
    [JsonSerializable(typeof(CoinGeckoCompanyHolding[]))]
    [JsonSerializable(typeof(CoinGeckoCompanyAsset[]))]
    [JsonSerializable(typeof(CoinGeckoDerivative[]))]
    [JsonSerializable(typeof(CoinGeckoDerivativeTicker[]))]
    [JsonSerializable(typeof(CoinGeckoDeveloperData[]))]
    [JsonSerializable(typeof(CoinGeckoExchange[]))]
    [JsonSerializable(typeof(CoinGeckoExchangeDerivative[]))]
    [JsonSerializable(typeof(CoinGeckoExchangeDetails[]))]
    [JsonSerializable(typeof(CoinGeckoExchangeRates[]))]
    [JsonSerializable(typeof(CoinGeckoExchangeRate[]))]
    [JsonSerializable(typeof(CoinGeckoGlobalDataWrapper[]))]
    [JsonSerializable(typeof(CoinGeckoGlobalData[]))]
    [JsonSerializable(typeof(CoinGeckoGlobalDefiDataWrapper[]))]
    [JsonSerializable(typeof(CoinGeckoGlobalDefiData[]))]
    [JsonSerializable(typeof(CoinGeckoImages[]))]
    [JsonSerializable(typeof(CoinGeckoLinks[]))]
    [JsonSerializable(typeof(CoinGeckoListItem[]))]
    [JsonSerializable(typeof(CoinGeckoMarket[]))]
    [JsonSerializable(typeof(CoinGeckoMarketRoi[]))]
    [JsonSerializable(typeof(CoinGeckoMarketChart[]))]
    [JsonSerializable(typeof(CoinGeckoMarketChartValue[]))]
    [JsonSerializable(typeof(CoinGeckoMarketData[]))]
    [JsonSerializable(typeof(CoinGeckoMarketDataCategory[]))]
    [JsonSerializable(typeof(CoinGeckoNft[]))]
    [JsonSerializable(typeof(CoinGeckoNftDetails[]))]
    [JsonSerializable(typeof(CoinGeckoNftValue[]))]
    [JsonSerializable(typeof(CoinGeckoNftDate[]))]
    [JsonSerializable(typeof(CoinGeckoNftLink[]))]
    [JsonSerializable(typeof(CoinGeckoOhlc[]))]
    [JsonSerializable(typeof(CoinGeckoPlatform[]))]
    [JsonSerializable(typeof(CoinGeckoPublicInterestStats[]))]
    [JsonSerializable(typeof(CoinGeckoSearchResult[]))]
    [JsonSerializable(typeof(CoinGeckoAssetResult[]))]
    [JsonSerializable(typeof(CoinGeckoExchangeResult[]))]
    [JsonSerializable(typeof(CoinGeckoCategoryResult[]))]
    [JsonSerializable(typeof(CoinGeckoNftResult[]))]
    [JsonSerializable(typeof(CoinGeckoStatusUpdate[]))]
    [JsonSerializable(typeof(CoinGeckoProject[]))]
    [JsonSerializable(typeof(CoinGeckoTicker[]))]
    [JsonSerializable(typeof(CoinGeckoTickers[]))]
    [JsonSerializable(typeof(CoinGeckoTrendingSearch[]))]
    [JsonSerializable(typeof(CoinGeckoTrendingAsset[]))]
    [JsonSerializable(typeof(CoinGeckoTrendingNft[]))]
    [JsonSerializable(typeof(CoinGeckoTrendingNftData[]))]
    [JsonSerializable(typeof(CoinGeckoTrendingCategory[]))]
    [JsonSerializable(typeof(CoinGeckoTrendingCategoryData[]))]
    [JsonSerializable(typeof(string))]
    [JsonSerializable(typeof(int?))]
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(long?))]
    [JsonSerializable(typeof(long))]
    [JsonSerializable(typeof(decimal?))]
    [JsonSerializable(typeof(decimal))]
    [JsonSerializable(typeof(System.DateTime))]
    [JsonSerializable(typeof(System.DateTime?))]
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
    }
}
