using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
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
        private static JsonPropertyInfo[] CoinGeckoNftDetailsPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[37];
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Id,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Id = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("Id", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).ContractAddress,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).ContractAddress = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ContractAddress",
                JsonPropertyName = "contract_address",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("ContractAddress", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).AssetPlatformId,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).AssetPlatformId = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AssetPlatformId",
                JsonPropertyName = "asset_platform_id",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("AssetPlatformId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Name,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Name = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Symbol,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Symbol = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Symbol",
                JsonPropertyName = "symbol",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("Symbol", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;
            var info5 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).MarketCapRank,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).MarketCapRank = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MarketCapRank",
                JsonPropertyName = "market_cap_rank",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("MarketCapRank", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int?), System.Array.Empty<System.Type>(), null),
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new JsonPropertyInfoValues<CoinGeckoImages>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Images,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Images = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Images",
                JsonPropertyName = "image",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("Images", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoImages), System.Array.Empty<System.Type>(), null),
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            var info7 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).BannerImage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).BannerImage = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "BannerImage",
                JsonPropertyName = "banner_image",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("BannerImage", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);
            var info8 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Description,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Description = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Description",
                JsonPropertyName = "description",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("Description", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[8] = JsonMetadataServices.CreatePropertyInfo(options, info8);
            properties[8].IsGetNullable = false;
            properties[8].IsSetNullable = false;
            var info9 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).NativeCurrency,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).NativeCurrency = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NativeCurrency",
                JsonPropertyName = "native_currency",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("NativeCurrency", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[9] = JsonMetadataServices.CreatePropertyInfo(options, info9);
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;
            var info10 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).NativeCurrencySymbol,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).NativeCurrencySymbol = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NativeCurrencySymbol",
                JsonPropertyName = "native_currency_symbol",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("NativeCurrencySymbol", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[10] = JsonMetadataServices.CreatePropertyInfo(options, info10);
            properties[10].IsGetNullable = false;
            properties[10].IsSetNullable = false;
            var info11 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPriceInUsd24hPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPriceInUsd24hPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FloorPriceInUsd24hPercentageChange",
                JsonPropertyName = "floor_price_in_usd_24h_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("FloorPriceInUsd24hPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            properties[11] = JsonMetadataServices.CreatePropertyInfo(options, info11);
            var info12 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).NumberOfUniqueAddresses,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).NumberOfUniqueAddresses = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NumberOfUniqueAddresses",
                JsonPropertyName = "number_of_unique_addresses",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("NumberOfUniqueAddresses", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            properties[12] = JsonMetadataServices.CreatePropertyInfo(options, info12);
            var info13 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).NumberOfUniqueAddresses24hChangePercentage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).NumberOfUniqueAddresses24hChangePercentage = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NumberOfUniqueAddresses24hChangePercentage",
                JsonPropertyName = "number_of_unique_addresses_24h_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("NumberOfUniqueAddresses24hChangePercentage", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            properties[13] = JsonMetadataServices.CreatePropertyInfo(options, info13);
            var info14 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).VolumeInUsd24hPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).VolumeInUsd24hPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "VolumeInUsd24hPercentageChange",
                JsonPropertyName = "volume_in_usd_24h_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("VolumeInUsd24hPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            properties[14] = JsonMetadataServices.CreatePropertyInfo(options, info14);
            var info15 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).TotalSupply,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).TotalSupply = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "TotalSupply",
                JsonPropertyName = "total_supply",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("TotalSupply", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            properties[15] = JsonMetadataServices.CreatePropertyInfo(options, info15);
            var info16 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FloorPrice",
                JsonPropertyName = "floor_price",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("FloorPrice", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[16] = JsonMetadataServices.CreatePropertyInfo(options, info16);
            var info17 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).MarketCap,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).MarketCap = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MarketCap",
                JsonPropertyName = "market_cap",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("MarketCap", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[17] = JsonMetadataServices.CreatePropertyInfo(options, info17);
            var info18 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Volume24h,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Volume24h = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Volume24h",
                JsonPropertyName = "volume_24h",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("Volume24h", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[18] = JsonMetadataServices.CreatePropertyInfo(options, info18);
            var info19 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice24hPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice24hPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FloorPrice24hPercentageChange",
                JsonPropertyName = "floor_price_24h_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("FloorPrice24hPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[19] = JsonMetadataServices.CreatePropertyInfo(options, info19);
            var info20 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).MarketCap24hPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).MarketCap24hPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MarketCap24hPercentageChange",
                JsonPropertyName = "market_cap_24h_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("MarketCap24hPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[20] = JsonMetadataServices.CreatePropertyInfo(options, info20);
            var info21 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Volume24hPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Volume24hPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Volume24hPercentageChange",
                JsonPropertyName = "volume_24h_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("Volume24hPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[21] = JsonMetadataServices.CreatePropertyInfo(options, info21);
            var info22 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).OneDaySales,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).OneDaySales = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OneDaySales",
                JsonPropertyName = "one_day_sales",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("OneDaySales", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            properties[22] = JsonMetadataServices.CreatePropertyInfo(options, info22);
            var info23 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).OneDaySales24hPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).OneDaySales24hPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OneDaySales24hPercentageChange",
                JsonPropertyName = "one_day_sales_24h_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("OneDaySales24hPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            properties[23] = JsonMetadataServices.CreatePropertyInfo(options, info23);
            var info24 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).OneDayAverageSalesPrice,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).OneDayAverageSalesPrice = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OneDayAverageSalesPrice",
                JsonPropertyName = "one_day_average_sale_price",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("OneDayAverageSalesPrice", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            properties[24] = JsonMetadataServices.CreatePropertyInfo(options, info24);
            var info25 = new JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).OneDayAverageSalesPrice24hPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).OneDayAverageSalesPrice24hPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OneDayAverageSalesPrice24hPercentageChange",
                JsonPropertyName = "one_day_average_sale_price_24h_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("OneDayAverageSalesPrice24hPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            properties[25] = JsonMetadataServices.CreatePropertyInfo(options, info25);
            var info26 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice7dPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice7dPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FloorPrice7dPercentageChange",
                JsonPropertyName = "floor_price_7d_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("FloorPrice7dPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[26] = JsonMetadataServices.CreatePropertyInfo(options, info26);
            var info27 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice14dPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice14dPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FloorPrice14dPercentageChange",
                JsonPropertyName = "floor_price_14d_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("FloorPrice14dPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[27] = JsonMetadataServices.CreatePropertyInfo(options, info27);
            var info28 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice30dPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice30dPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FloorPrice30dPercentageChange",
                JsonPropertyName = "floor_price_30d_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("FloorPrice30dPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[28] = JsonMetadataServices.CreatePropertyInfo(options, info28);
            var info29 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice60dPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice60dPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FloorPrice60dPercentageChange",
                JsonPropertyName = "floor_price_60d_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("FloorPrice60dPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[29] = JsonMetadataServices.CreatePropertyInfo(options, info29);
            var info30 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice1yPercentageChange,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).FloorPrice1yPercentageChange = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FloorPrice1yPercentageChange",
                JsonPropertyName = "floor_price_1y_percentage_change",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("FloorPrice1yPercentageChange", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[30] = JsonMetadataServices.CreatePropertyInfo(options, info30);
            var info31 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).UserFavoritesCount,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).UserFavoritesCount = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "UserFavoritesCount",
                JsonPropertyName = "user_favorites_count",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("UserFavoritesCount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(int), System.Array.Empty<System.Type>(), null),
            };
            properties[31] = JsonMetadataServices.CreatePropertyInfo(options, info31);
            var info32 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).AllTimeHigh,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).AllTimeHigh = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AllTimeHigh",
                JsonPropertyName = "ath",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("AllTimeHigh", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[32] = JsonMetadataServices.CreatePropertyInfo(options, info32);
            var info33 = new JsonPropertyInfoValues<CoinGeckoNftValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).AllTimeHighChangePercentage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).AllTimeHighChangePercentage = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AllTimeHighChangePercentage",
                JsonPropertyName = "ath_change_percentage",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("AllTimeHighChangePercentage", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftValue), System.Array.Empty<System.Type>(), null),
            };
            properties[33] = JsonMetadataServices.CreatePropertyInfo(options, info33);
            var info34 = new JsonPropertyInfoValues<CoinGeckoNftDate>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).AllTimeHighDate,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).AllTimeHighDate = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AllTimeHighDate",
                JsonPropertyName = "ath_date",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("AllTimeHighDate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftDate), System.Array.Empty<System.Type>(), null),
            };
            properties[34] = JsonMetadataServices.CreatePropertyInfo(options, info34);
            var info35 = new JsonPropertyInfoValues<Dictionary<string, string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Links,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Links = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Links",
                JsonPropertyName = "links",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("Links", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(Dictionary<string, string>), System.Array.Empty<System.Type>(), null),
            };
            properties[35] = JsonMetadataServices.CreatePropertyInfo(options, info35);
            properties[35].IsGetNullable = false;
            properties[35].IsSetNullable = false;
            var info36 = new JsonPropertyInfoValues<CoinGeckoNftLink[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Explorers,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails)obj).Explorers = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Explorers",
                JsonPropertyName = "explorers",
                AttributeProviderFactory = static () => typeof(CoinGeckoNftDetails).GetProperty("Explorers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(CoinGeckoNftLink[]), System.Array.Empty<System.Type>(), null),
            };
            properties[36] = JsonMetadataServices.CreatePropertyInfo(options, info36);
            properties[36].IsGetNullable = false;
            properties[36].IsSetNullable = false;
            return properties;
        }
    }
}
