/*
 * Gives System.Text.Json compile-time serialization metadata for the CoinGecko model types and a
 * few primitive and dictionary shapes, so these types can be serialized without runtime
 * reflection. The JsonSerializable attributes name root types, and the source generator adds the
 * rest of this partial class. It also emits metadata for each type reachable from a root, such as
 * array element types and property types. The class is internal, so only code in this assembly can
 * pass it or its type info to the serializer.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using CoinGecko.Net.Objects.Models;

namespace CoinGecko.Net.Converters
{
    // Each root listed here gets generated metadata. A type that is neither listed nor reachable
    // from a listed type has none, so a new model must be added before this context can handle it.
    // Listing the array form, such as CoinGeckoAsset[], covers both the array and its element
    // type. The nested dictionary maps string keys to inner string-keyed maps of nullable
    // decimals. A JSON null inside it becomes a null value, not a missing key. The scalar and
    // nullable entries let values such as a bare decimal or DateTime? be read at top level.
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
