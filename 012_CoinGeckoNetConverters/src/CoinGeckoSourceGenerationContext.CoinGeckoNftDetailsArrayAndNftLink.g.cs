using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using CoinGecko.Net.Objects.Models;
using System.Reflection;
using System.CodeDom.Compiler;

namespace CoinGecko.Net.Converters
{
    [JsonSerializable(typeof(Dictionary<string, Dictionary<string, decimal?>>))]
    [JsonSerializable(typeof(IDictionary<string, object>))]
    [JsonSerializable(typeof(CoinGecko.Net.Objects.Models.ItemWrapper<CoinGeckoTrendingAsset>))]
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
        private void CoinGeckoNftDetailsSerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_contract_address, value.ContractAddress);
            writer.WriteString(PropName_asset_platform_id, value.AssetPlatformId);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_symbol, value.Symbol);
            writer.WritePropertyName(PropName_market_cap_rank);
            JsonSerializer.Serialize(writer, value.MarketCapRank, NullableInt32);
            writer.WritePropertyName(PropName_image);
            CoinGeckoImagesSerializeHandler(writer, value.Images);
            writer.WriteString(PropName_banner_image, value.BannerImage);
            writer.WriteString(PropName_description, value.Description);
            writer.WriteString(PropName_native_currency, value.NativeCurrency);
            writer.WriteString(PropName_native_currency_symbol, value.NativeCurrencySymbol);
            writer.WritePropertyName(PropName_floor_price_in_usd_24h_percentage_change);
            JsonSerializer.Serialize(writer, value.FloorPriceInUsd24hPercentageChange, NullableDecimal);
            writer.WritePropertyName(PropName_number_of_unique_addresses);
            JsonSerializer.Serialize(writer, value.NumberOfUniqueAddresses, NullableDecimal);
            writer.WritePropertyName(PropName_number_of_unique_addresses_24h_percentage_change);
            JsonSerializer.Serialize(writer, value.NumberOfUniqueAddresses24hChangePercentage, NullableDecimal);
            writer.WritePropertyName(PropName_volume_in_usd_24h_percentage_change);
            JsonSerializer.Serialize(writer, value.VolumeInUsd24hPercentageChange, NullableDecimal);
            writer.WritePropertyName(PropName_total_supply);
            JsonSerializer.Serialize(writer, value.TotalSupply, NullableDecimal);
            writer.WritePropertyName(PropName_floor_price);
            CoinGeckoNftValueSerializeHandler(writer, value.FloorPrice);
            writer.WritePropertyName(PropName_market_cap);
            CoinGeckoNftValueSerializeHandler(writer, value.MarketCap);
            writer.WritePropertyName(PropName_volume_24h);
            CoinGeckoNftValueSerializeHandler(writer, value.Volume24h);
            writer.WritePropertyName(PropName_floor_price_24h_percentage_change);
            CoinGeckoNftValueSerializeHandler(writer, value.FloorPrice24hPercentageChange);
            writer.WritePropertyName(PropName_market_cap_24h_percentage_change);
            CoinGeckoNftValueSerializeHandler(writer, value.MarketCap24hPercentageChange);
            writer.WritePropertyName(PropName_volume_24h_percentage_change);
            CoinGeckoNftValueSerializeHandler(writer, value.Volume24hPercentageChange);
            writer.WritePropertyName(PropName_one_day_sales);
            JsonSerializer.Serialize(writer, value.OneDaySales, NullableDecimal);
            writer.WritePropertyName(PropName_one_day_sales_24h_percentage_change);
            JsonSerializer.Serialize(writer, value.OneDaySales24hPercentageChange, NullableDecimal);
            writer.WritePropertyName(PropName_one_day_average_sale_price);
            JsonSerializer.Serialize(writer, value.OneDayAverageSalesPrice, NullableDecimal);
            writer.WritePropertyName(PropName_one_day_average_sale_price_24h_percentage_change);
            JsonSerializer.Serialize(writer, value.OneDayAverageSalesPrice24hPercentageChange, NullableDecimal);
            writer.WritePropertyName(PropName_floor_price_7d_percentage_change);
            CoinGeckoNftValueSerializeHandler(writer, value.FloorPrice7dPercentageChange);
            writer.WritePropertyName(PropName_floor_price_14d_percentage_change);
            CoinGeckoNftValueSerializeHandler(writer, value.FloorPrice14dPercentageChange);
            writer.WritePropertyName(PropName_floor_price_30d_percentage_change);
            CoinGeckoNftValueSerializeHandler(writer, value.FloorPrice30dPercentageChange);
            writer.WritePropertyName(PropName_floor_price_60d_percentage_change);
            CoinGeckoNftValueSerializeHandler(writer, value.FloorPrice60dPercentageChange);
            writer.WritePropertyName(PropName_floor_price_1y_percentage_change);
            CoinGeckoNftValueSerializeHandler(writer, value.FloorPrice1yPercentageChange);
            writer.WriteNumber(PropName_user_favorites_count, value.UserFavoritesCount);
            writer.WritePropertyName(PropName_ath);
            CoinGeckoNftValueSerializeHandler(writer, value.AllTimeHigh);
            writer.WritePropertyName(PropName_ath_change_percentage);
            CoinGeckoNftValueSerializeHandler(writer, value.AllTimeHighChangePercentage);
            writer.WritePropertyName(PropName_ath_date);
            CoinGeckoNftDateSerializeHandler(writer, value.AllTimeHighDate);
            writer.WritePropertyName(PropName_links);
            DictionaryStringStringSerializeHandler(writer, value.Links);
            writer.WritePropertyName(PropName_explorers);
            CoinGeckoNftLinkArraySerializeHandler(writer, value.Explorers);

            writer.WriteEndObject();
        }

        /// <summary>
        /// The JsonTypeInfo for global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[].
        /// </summary>
        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]> CoinGeckoNftDetailsArray { get => _CoinGeckoNftDetailsArray ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[])); }
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]> Create_CoinGeckoNftDetailsArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoNftDetailsArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoNftDetailsArraySerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoNftDetailsSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The JsonTypeInfo for global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink.
        /// </summary>
        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink> CoinGeckoNftLink { get => _CoinGeckoNftLink ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink)); }
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink> Create_CoinGeckoNftLink(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink> objectInfo = new()
                {
                    ObjectCreator = () => new global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoNftLinkPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoinGeckoNftLinkSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] CoinGeckoNftLinkPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink)obj).Name,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink)obj).Name = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink)obj).Link,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink)obj).Link = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Link",
                JsonPropertyName = "link",
                AttributeProviderFactory = () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink).GetProperty("Link", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            return properties;
        }

        private void CoinGeckoNftLinkSerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_link, value.Link);

            writer.WriteEndObject();
        }

        /// <summary>
        /// The JsonTypeInfo for global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[].
        /// </summary>
        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]> CoinGeckoNftLinkArray { get => _CoinGeckoNftLinkArray ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[])); }
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]> Create_CoinGeckoNftLinkArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoNftLinkArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoNftLinkArraySerializeHandler(Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoNftLinkSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// The JsonTypeInfo for global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult.
        /// </summary>
        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult> CoinGeckoNftResult { get => _CoinGeckoNftResult ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult)); }
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult> Create_CoinGeckoNftResult(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult> objectInfo = new()
                {
                    ObjectCreator = () => new global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoNftResultPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoinGeckoNftResultSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
