/*
 * Declares a System.Text.Json source-generation context: the JsonSerializable attributes name root
 * types, and the source generator fills in the rest of this partial class with compile-time type
 * metadata for them. Serialization calls that are passed this context, or its generated type-info
 * properties, can read and write these types without runtime reflection. The context holds no
 * state of its own. To make a new type usable through it, add an attribute here and rebuild. The
 * class must stay partial so the generated half can merge with it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using CoinGecko.Net.Objects.Models;
using CryptoExchange.Net.Converters;

namespace CoinGecko.Net.Converters
{
    // The generator also produces metadata for the types it can reach from each root, such as the
    // element type of an array and the types of its public members. So listing CoinGeckoAsset[]
    // covers CoinGeckoAsset and the types of its properties as well. The generic dictionaries and
    // the wrapper are listed as closed types, because only those exact instantiations get
    // metadata. The nullable and non-nullable forms of int, long, decimal and DateTime are
    // separate entries, because each gets its own type info.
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
    [JsonSerializable(typeof(DateTime))]
    [JsonSerializable(typeof(DateTime?))]
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
    }
}
