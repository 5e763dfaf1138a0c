/*
 * Declares a System.Text.Json source-generation context, so JSON for the listed types can be read
 * and written from metadata built at compile time instead of by runtime reflection. The class body
 * is empty on purpose: being partial and deriving from JsonSerializerContext lets the source
 * generator add the members. Each JsonSerializable attribute names a root type to generate
 * metadata for. The generator also covers the types those roots contain, such as the element type
 * of each listed array. Because the class is internal, only code in this assembly can pass it or
 * its type info to the serializer.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
namespace CoinGecko.Net.Converters
{
    // Most model types are registered as arrays, which lets callers deserialize either a whole
    // JSON array or, through the generated element metadata, a single object. The generic
    // IDictionary of string to object is there for loosely shaped payloads. ItemWrapper is
    // registered in its one closed form, over the trending asset type, because a generic type is
    // only covered when a concrete type argument is given. The trailing group covers plain
    // scalars, their nullable forms, DateTime and a nested string-keyed dictionary of nullable
    // decimals, so those can be converted directly as well. A type that is not reachable from any
    // attribute gets no metadata from this context. The empty JsonSourceGenerationOptions keeps
    // the default settings, so names and number handling follow the attributes on the models
    // themselves.
    [JsonSerializable(typeof(System.Collections.Generic.IDictionary<string, object>))]
    [JsonSerializable(typeof(Objects.Models.ItemWrapper<Objects.Models.CoinGeckoTrendingAsset>))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoApiUsage[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoAsset[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoAssetDetails[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoAssetExchange[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoAssetHistory[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoMarketDataBasic[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoAssetPlatform[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoCategory[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoCodeAddDel[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoCommunityData[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoCompanyHolding[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoCompanyAsset[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoDerivative[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoDerivativeTicker[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoDeveloperData[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoExchange[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoExchangeDerivative[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoExchangeDetails[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoExchangeRates[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoExchangeRate[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoGlobalDataWrapper[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoGlobalData[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoGlobalDefiDataWrapper[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoGlobalDefiData[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoImages[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoLinks[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoListItem[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoMarket[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoMarketRoi[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoMarketChart[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoMarketChartValue[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoMarketData[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoMarketDataCategory[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoNft[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoNftDetails[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoNftValue[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoNftDate[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoNftLink[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoOhlc[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoPlatform[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoPublicInterestStats[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoSearchResult[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoAssetResult[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoExchangeResult[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoCategoryResult[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoNftResult[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoStatusUpdate[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoProject[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoTicker[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoTickers[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoTrendingSearch[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoTrendingAsset[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoTrendingNft[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoTrendingNftData[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoTrendingCategory[]))]
    [JsonSerializable(typeof(Objects.Models.CoinGeckoTrendingCategoryData[]))]

    [JsonSerializable(typeof(string))]
    [JsonSerializable(typeof(Dictionary<string, Dictionary<string, decimal?>>))]
    [JsonSerializable(typeof(int?))]
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(long?))]
    [JsonSerializable(typeof(long))]
    [JsonSerializable(typeof(decimal?))]
    [JsonSerializable(typeof(decimal))]
    [JsonSerializable(typeof(DateTime))]
    [JsonSerializable(typeof(DateTime?))]


    [JsonSourceGenerationOptions()]
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
    }
}
