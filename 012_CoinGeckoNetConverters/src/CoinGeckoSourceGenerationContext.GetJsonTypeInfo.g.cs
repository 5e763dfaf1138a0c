#pragma warning disable CS8618

namespace CoinGecko.Net.Converters
{
    /// <inheritdoc />
    partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(bool?))
            {
                return Create_NullableBoolean(options);
            }

            if (type == typeof(decimal))
            {
                return Create_Decimal(options);
            }

            if (type == typeof(decimal?))
            {
                return Create_NullableDecimal(options);
            }

            if (type == typeof(double))
            {
                return Create_Double(options);
            }

            if (type == typeof(double?))
            {
                return Create_NullableDouble(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage))
            {
                return Create_CoinGeckoApiUsage(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage[]))
            {
                return Create_CoinGeckoApiUsageArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAsset))
            {
                return Create_CoinGeckoAsset(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAsset[]))
            {
                return Create_CoinGeckoAssetArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetDetails))
            {
                return Create_CoinGeckoAssetDetails(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetDetails[]))
            {
                return Create_CoinGeckoAssetDetailsArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetExchange))
            {
                return Create_CoinGeckoAssetExchange(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetExchange[]))
            {
                return Create_CoinGeckoAssetExchangeArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetHistory))
            {
                return Create_CoinGeckoAssetHistory(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetHistory[]))
            {
                return Create_CoinGeckoAssetHistoryArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetPlatform))
            {
                return Create_CoinGeckoAssetPlatform(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetPlatform[]))
            {
                return Create_CoinGeckoAssetPlatformArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult))
            {
                return Create_CoinGeckoAssetResult(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]))
            {
                return Create_CoinGeckoAssetResultArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategory))
            {
                return Create_CoinGeckoCategory(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategory[]))
            {
                return Create_CoinGeckoCategoryArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategoryResult))
            {
                return Create_CoinGeckoCategoryResult(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategoryResult[]))
            {
                return Create_CoinGeckoCategoryResultArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCodeAddDel))
            {
                return Create_CoinGeckoCodeAddDel(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCodeAddDel[]))
            {
                return Create_CoinGeckoCodeAddDelArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData))
            {
                return Create_CoinGeckoCommunityData(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]))
            {
                return Create_CoinGeckoCommunityDataArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset))
            {
                return Create_CoinGeckoCompanyAsset(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset[]))
            {
                return Create_CoinGeckoCompanyAssetArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyHolding))
            {
                return Create_CoinGeckoCompanyHolding(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyHolding[]))
            {
                return Create_CoinGeckoCompanyHoldingArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivative))
            {
                return Create_CoinGeckoDerivative(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivative[]))
            {
                return Create_CoinGeckoDerivativeArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker))
            {
                return Create_CoinGeckoDerivativeTicker(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]))
            {
                return Create_CoinGeckoDerivativeTickerArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData))
            {
                return Create_CoinGeckoDeveloperData(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData[]))
            {
                return Create_CoinGeckoDeveloperDataArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange))
            {
                return Create_CoinGeckoExchange(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange[]))
            {
                return Create_CoinGeckoExchangeArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative))
            {
                return Create_CoinGeckoExchangeDerivative(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]))
            {
                return Create_CoinGeckoExchangeDerivativeArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails))
            {
                return Create_CoinGeckoExchangeDetails(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails[]))
            {
                return Create_CoinGeckoExchangeDetailsArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRate))
            {
                return Create_CoinGeckoExchangeRate(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRate[]))
            {
                return Create_CoinGeckoExchangeRateArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRates))
            {
                return Create_CoinGeckoExchangeRates(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRates[]))
            {
                return Create_CoinGeckoExchangeRatesArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult))
            {
                return Create_CoinGeckoExchangeResult(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]))
            {
                return Create_CoinGeckoExchangeResultArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData))
            {
                return Create_CoinGeckoGlobalData(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData[]))
            {
                return Create_CoinGeckoGlobalDataArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDataWrapper))
            {
                return Create_CoinGeckoGlobalDataWrapper(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDataWrapper[]))
            {
                return Create_CoinGeckoGlobalDataWrapperArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiData))
            {
                return Create_CoinGeckoGlobalDefiData(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiData[]))
            {
                return Create_CoinGeckoGlobalDefiDataArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper))
            {
                return Create_CoinGeckoGlobalDefiDataWrapper(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]))
            {
                return Create_CoinGeckoGlobalDefiDataWrapperArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages))
            {
                return Create_CoinGeckoImages(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages[]))
            {
                return Create_CoinGeckoImagesArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks))
            {
                return Create_CoinGeckoLinks(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]))
            {
                return Create_CoinGeckoLinksArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem))
            {
                return Create_CoinGeckoListItem(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]))
            {
                return Create_CoinGeckoListItemArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarket))
            {
                return Create_CoinGeckoMarket(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarket[]))
            {
                return Create_CoinGeckoMarketArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketChart))
            {
                return Create_CoinGeckoMarketChart(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketChart[]))
            {
                return Create_CoinGeckoMarketChartArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketChartValue))
            {
                return Create_CoinGeckoMarketChartValue(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketChartValue[]))
            {
                return Create_CoinGeckoMarketChartValueArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData))
            {
                return Create_CoinGeckoMarketData(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData[]))
            {
                return Create_CoinGeckoMarketDataArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketDataBasic))
            {
                return Create_CoinGeckoMarketDataBasic(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketDataBasic[]))
            {
                return Create_CoinGeckoMarketDataBasicArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketDataCategory))
            {
                return Create_CoinGeckoMarketDataCategory(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketDataCategory[]))
            {
                return Create_CoinGeckoMarketDataCategoryArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi))
            {
                return Create_CoinGeckoMarketRoi(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]))
            {
                return Create_CoinGeckoMarketRoiArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNft))
            {
                return Create_CoinGeckoNft(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNft[]))
            {
                return Create_CoinGeckoNftArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDate))
            {
                return Create_CoinGeckoNftDate(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDate[]))
            {
                return Create_CoinGeckoNftDateArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails))
            {
                return Create_CoinGeckoNftDetails(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]))
            {
                return Create_CoinGeckoNftDetailsArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink))
            {
                return Create_CoinGeckoNftLink(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]))
            {
                return Create_CoinGeckoNftLinkArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult))
            {
                return Create_CoinGeckoNftResult(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult[]))
            {
                return Create_CoinGeckoNftResultArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue))
            {
                return Create_CoinGeckoNftValue(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue[]))
            {
                return Create_CoinGeckoNftValueArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc))
            {
                return Create_CoinGeckoOhlc(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]))
            {
                return Create_CoinGeckoOhlcArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform))
            {
                return Create_CoinGeckoPlatform(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]))
            {
                return Create_CoinGeckoPlatformArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoProject))
            {
                return Create_CoinGeckoProject(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoProject[]))
            {
                return Create_CoinGeckoProjectArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPublicInterestStats))
            {
                return Create_CoinGeckoPublicInterestStats(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPublicInterestStats[]))
            {
                return Create_CoinGeckoPublicInterestStatsArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult))
            {
                return Create_CoinGeckoSearchResult(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]))
            {
                return Create_CoinGeckoSearchResultArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate))
            {
                return Create_CoinGeckoStatusUpdate(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]))
            {
                return Create_CoinGeckoStatusUpdateArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTicker))
            {
                return Create_CoinGeckoTicker(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTicker[]))
            {
                return Create_CoinGeckoTickerArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTickers))
            {
                return Create_CoinGeckoTickers(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTickers[]))
            {
                return Create_CoinGeckoTickersArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset))
            {
                return Create_CoinGeckoTrendingAsset(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset[]))
            {
                return Create_CoinGeckoTrendingAssetArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategory))
            {
                return Create_CoinGeckoTrendingCategory(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategory[]))
            {
                return Create_CoinGeckoTrendingCategoryArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategoryData))
            {
                return Create_CoinGeckoTrendingCategoryData(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategoryData[]))
            {
                return Create_CoinGeckoTrendingCategoryDataArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNft))
            {
                return Create_CoinGeckoTrendingNft(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNft[]))
            {
                return Create_CoinGeckoTrendingNftArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNftData))
            {
                return Create_CoinGeckoTrendingNftData(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNftData[]))
            {
                return Create_CoinGeckoTrendingNftDataArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingSearch))
            {
                return Create_CoinGeckoTrendingSearch(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingSearch[]))
            {
                return Create_CoinGeckoTrendingSearchArray(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.ItemWrapper<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset>))
            {
                return Create_ItemWrapperCoinGeckoTrendingAsset(options);
            }

            if (type == typeof(global::CoinGecko.Net.Objects.Models.ItemWrapper<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset>[]))
            {
                return Create_ItemWrapperCoinGeckoTrendingAssetArray(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, decimal?>))
            {
                return Create_DictionaryStringNullableDecimal(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, decimal>))
            {
                return Create_DictionaryStringDecimal(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRate>))
            {
                return Create_DictionaryStringCoinGeckoExchangeRate(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform>))
            {
                return Create_DictionaryStringCoinGeckoPlatform(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, decimal?>>))
            {
                return Create_DictionaryStringDictionaryStringNullableDecimal(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>))
            {
                return Create_DictionaryStringIEnumerableString(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::System.DateTime?>))
            {
                return Create_DictionaryStringNullableDateTime(options);
            }

            if (type == typeof(global::System.Collections.Generic.Dictionary<string, string>))
            {
                return Create_DictionaryStringString(options);
            }

            if (type == typeof(global::System.Collections.Generic.IDictionary<string, object>))
            {
                return Create_IDictionaryStringObject(options);
            }

            if (type == typeof(global::System.Collections.Generic.IEnumerable<string>))
            {
                return Create_IEnumerableString(options);
            }

            if (type == typeof(global::System.DateTime))
            {
                return Create_DateTime(options);
            }

            if (type == typeof(global::System.DateTime?))
            {
                return Create_NullableDateTime(options);
            }

            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(int?))
            {
                return Create_NullableInt32(options);
            }

            if (type == typeof(int[]))
            {
                return Create_Int32Array(options);
            }

            if (type == typeof(long))
            {
                return Create_Int64(options);
            }

            if (type == typeof(long?))
            {
                return Create_NullableInt64(options);
            }

            if (type == typeof(object))
            {
                return Create_Object(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            if (type == typeof(string[]))
            {
                return Create_StringArray(options);
            }

            return null;
        }
    }
}
