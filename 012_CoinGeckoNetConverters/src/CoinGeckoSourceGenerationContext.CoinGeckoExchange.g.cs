using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using CoinGecko.Net.Objects.Models;

namespace CoinGecko.Net.Converters
{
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
    [System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.13.11305")]
    internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchange> CoinGeckoExchange => _CoinGeckoExchange ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchange>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange));
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoExchangePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[12];
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Id,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Name,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).YearEstablished,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).YearEstablished = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "YearEstablished",
                JsonPropertyName = "year_established",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("YearEstablished", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Country,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Country = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Country",
                JsonPropertyName = "country",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("Country", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Description,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Description = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Description",
                JsonPropertyName = "description",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("Description", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Url,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Url = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Url",
                JsonPropertyName = "url",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("Url", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Image,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).Image = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Image",
                JsonPropertyName = "image",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("Image", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool?>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).HasTradingIncentive,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).HasTradingIncentive = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HasTradingIncentive",
                JsonPropertyName = "has_trading_incentive",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("HasTradingIncentive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(bool?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).TrustScore,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).TrustScore = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TrustScore",
                JsonPropertyName = "trust_score",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("TrustScore", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).TrustScoreRank,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).TrustScoreRank = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TrustScoreRank",
                JsonPropertyName = "trust_score_rank",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("TrustScoreRank", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<decimal?>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).TradeVolume24hBtc,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).TradeVolume24hBtc = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TradeVolume24hBtc",
                JsonPropertyName = "trade_volume_24h_btc",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("TradeVolume24hBtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(decimal?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<decimal?>(options, new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).TradeVolume24hBtcNormalized,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoExchange)obj).TradeVolume24hBtcNormalized = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TradeVolume24hBtcNormalized",
                JsonPropertyName = "trade_volume_24h_btc_normalized",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange).GetProperty("TradeVolume24hBtcNormalized", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(decimal?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            });
            return properties;
        }
    }
}
