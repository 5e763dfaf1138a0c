/*
 * Declares a System.Text.Json source-generation context that gathers serialization metadata for
 * the CoinGecko model types, nested dictionaries and primitive values. Each JsonSerializable
 * attribute on the class names a root type. At compile time the source generator fills in the rest
 * of this empty partial class with metadata for those types and the types reachable from them.
 * Serializer calls that receive this context, or options built from it, can then read and write
 * those shapes without building type metadata through runtime reflection. The class is internal,
 * so only code in this assembly can pass it to the serializer.
 */
using CoinGecko.Net.Objects.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CoinGecko.Net.Converters
{
    // Each attribute adds one root type, and the generator also follows its public properties, so
    // nested models get metadata without their own entry here. A new model that is read or written
    // directly, not only as a property of a listed type, needs its own attribute, or this context
    // has no metadata for it. The nested dictionary entry covers JSON such as
    // {"a":{"b":1.5,"c":null}}, where the inner values may be null. Models are listed as arrays,
    // and an array entry also reaches its element type. The primitives are listed in both plain
    // and nullable forms so that each form gets its own entry.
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
