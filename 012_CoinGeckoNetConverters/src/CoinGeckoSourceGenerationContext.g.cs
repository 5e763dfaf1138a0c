using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CoinGecko.Net;
using CoinGecko.Net.Converters;
using CoinGecko.Net.Objects;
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
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] CoinGeckoDerivativeTickerPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[19];

            var info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).Symbol,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).Symbol = value!,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Symbol",
                JsonPropertyName = "symbol",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("Symbol", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).Base,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).Base = value!,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Base",
                JsonPropertyName = "base",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("Base", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).Target,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).Target = value!,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Target",
                JsonPropertyName = "target",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("Target", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).CoinId,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).CoinId = value!,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CoinId",
                JsonPropertyName = "coin_id",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("CoinId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).TargetCoinId,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).TargetCoinId = value!,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "TargetCoinId",
                JsonPropertyName = "target_coin_id",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("TargetCoinId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).TradeUrl,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).TradeUrl = value!,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "TradeUrl",
                JsonPropertyName = "trade_url",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("TradeUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            var info6 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).ContractType,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).ContractType = value!,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ContractType",
                JsonPropertyName = "contract_type",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("ContractType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            var info7 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).LastPrice,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).LastPrice = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastPrice",
                JsonPropertyName = "last",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("LastPrice", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);

            var info8 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).H24PercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).H24PercentageChange = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "H24PercentageChange",
                JsonPropertyName = "h24_percentage_change",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("H24PercentageChange", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);

            var info9 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).IndexPrice,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).IndexPrice = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IndexPrice",
                JsonPropertyName = "index",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("IndexPrice", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);

            var info10 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).IndexBasisPercentage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).IndexBasisPercentage = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "IndexBasisPercentage",
                JsonPropertyName = "index_basis_percentage",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("IndexBasisPercentage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[10] = JsonMetadataServices.CreatePropertyInfo(options, info10);

            var info11 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).BidAskSpread,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).BidAskSpread = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "BidAskSpread",
                JsonPropertyName = "bid_ask_spread",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("BidAskSpread", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[11] = JsonMetadataServices.CreatePropertyInfo(options, info11);

            var info12 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).FundingRate,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).FundingRate = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FundingRate",
                JsonPropertyName = "funding_rate",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("FundingRate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[12] = JsonMetadataServices.CreatePropertyInfo(options, info12);

            var info13 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).OpenInterestUsd,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).OpenInterestUsd = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OpenInterestUsd",
                JsonPropertyName = "open_interest_usd",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("OpenInterestUsd", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[13] = JsonMetadataServices.CreatePropertyInfo(options, info13);

            var info14 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).H24Volume,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).H24Volume = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "H24Volume",
                JsonPropertyName = "h24_volume",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("H24Volume", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[14] = JsonMetadataServices.CreatePropertyInfo(options, info14);

            var info15 = new JsonPropertyInfoValues<Dictionary<string, decimal?>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).ConvertedVolume,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).ConvertedVolume = value!,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ConvertedVolume",
                JsonPropertyName = "converted_volume",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("ConvertedVolume", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(Dictionary<string, decimal?>), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[15] = JsonMetadataServices.CreatePropertyInfo(options, info15);
            properties[15].IsGetNullable = false;
            properties[15].IsSetNullable = false;

            var info16 = new JsonPropertyInfoValues<Dictionary<string, decimal?>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).ConvertedLast,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).ConvertedLast = value!,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ConvertedLast",
                JsonPropertyName = "converted_last",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("ConvertedLast", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(Dictionary<string, decimal?>), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[16] = JsonMetadataServices.CreatePropertyInfo(options, info16);
            properties[16].IsGetNullable = false;
            properties[16].IsSetNullable = false;

            var info17 = new JsonPropertyInfoValues<DateTime>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).LastTradeTime,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).LastTradeTime = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LastTradeTime",
                JsonPropertyName = "last_traded",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("LastTradeTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(DateTime), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[17] = JsonMetadataServices.CreatePropertyInfo(options, info17);

            var info18 = new JsonPropertyInfoValues<DateTime?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).ExpireTime,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker)obj).ExpireTime = value,

                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ExpireTime",
                JsonPropertyName = "expired_at",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker).GetProperty("ExpireTime", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(DateTime?), global::System.Array.Empty<global::System.Type>(), null)!,
            };
            properties[18] = JsonMetadataServices.CreatePropertyInfo(options, info18);
            return properties;
        }
    }
}
