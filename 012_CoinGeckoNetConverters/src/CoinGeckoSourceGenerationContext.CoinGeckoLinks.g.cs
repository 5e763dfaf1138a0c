namespace CoinGecko.Net.Converters
{
    // Only the types listed here get serialization metadata from this context. Reading or writing
    // any other type through it fails, so a new response model must be added to this list. Arrays
    // are listed so whole-array responses can be read in one call. Primitive and DateTime entries
    // cover plain scalar responses.
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, decimal?>>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.IDictionary<string, object>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.ItemWrapper<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAsset[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetDetails[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetExchange[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetHistory[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketDataBasic[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetPlatform[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategory[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCodeAddDel[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyHolding[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivative[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchange[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRates[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRate[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDataWrapper[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoImages[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarket[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketChart[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketChartValue[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarketDataCategory[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNft[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftDate[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoPublicInterestStats[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCategoryResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoProject[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTicker[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTickers[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingSearch[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNft[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNftData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategory[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingCategoryData[]))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(string))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(int?))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(int))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(long?))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(long))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(decimal?))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(decimal))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.DateTime))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.DateTime?))]
    internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Builds the property metadata for CoinGeckoLinks. The returned array fixes the set of
        // JSON members bound to the type: a JSON member not named here is skipped on read, and a
        // class property not listed here is never read or written.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoLinksPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The size must equal the number of entries filled below, indexes 0 through 12. Adding
            // a property without growing the array throws on index; growing it without filling the
            // new slot leaves a null entry.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[13];

            // Every entry in this method follows the same pattern. The getter and setter cast to
            // CoinGeckoLinks directly, with no reflection on the hot path. The snake_case
            // JsonPropertyName is what binds the API member, while PropertyName is the C# name.
            // For example, "homepage" in JSON fills Homepage.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string[]>
            {
                // A null Converter means the converter for the property type is taken from the
                // options passed in. Only the bitcointalk entry overrides this.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).Homepage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).Homepage = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Homepage",
                JsonPropertyName = "homepage",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("Homepage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Creates the runtime property info from the values above, using the caller's options.
            // Custom converters and naming settings on those options are applied here.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string[]>(options, info0);
            // Marks the getter and setter as non-nullable, because the property is declared
            // non-nullable. When the options enable nullable annotation checks, a JSON null here
            // makes deserialization throw instead of storing null. Without that option these flags
            // have no effect.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).WhitePaper,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).WhitePaper = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WhitePaper",
                JsonPropertyName = "whitepaper",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("WhitePaper", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // WhitePaper has no nullability flags set, so a JSON null is stored as null even when
            // annotation checks are on. Callers must allow for a null value.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // The JSON name is singular but the property is plural and an array. "blockchain_site"
            // fills BlockchainSites. Renaming either side breaks the binding.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).BlockchainSites,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).BlockchainSites = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BlockchainSites",
                JsonPropertyName = "blockchain_site",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("BlockchainSites", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Non-nullable like Homepage. A missing member leaves the property at its initial
            // value, while an explicit null is rejected only under annotation checks.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string[]>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            // "official_forum_url" maps to the plural array OfficialForumUrls. The same
            // singular-to-plural pattern applies to "chat_url" and "announcement_url" below.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).OfficialForumUrls,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).OfficialForumUrls = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OfficialForumUrls",
                JsonPropertyName = "official_forum_url",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("OfficialForumUrls", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string[]>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).ChatUrls,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).ChatUrls = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ChatUrls",
                JsonPropertyName = "chat_url",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("ChatUrls", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string[]>(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).AnnouncementUrls,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).AnnouncementUrls = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AnnouncementUrls",
                JsonPropertyName = "announcement_url",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("AnnouncementUrls", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string[]), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string[]>(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            // This is a single string, not an array. A JSON array at this member fails to read
            // with the default string converter.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).TwitterScreenName,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).TwitterScreenName = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TwitterScreenName",
                JsonPropertyName = "twitter_screen_name",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("TwitterScreenName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Flagged non-nullable, so under annotation checks an explicit null for the screen
            // name throws.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            // The JSON name "facebook_username" differs from the property name FacebookName. The
            // string literal, not the property name, decides which member is read.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).FacebookName,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).FacebookName = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FacebookName",
                JsonPropertyName = "facebook_username",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("FacebookName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info7);
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;

            // This identifier may arrive as a JSON number as well as a string. The default string
            // converter throws on a number token.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // NumberStringConverter is wrapped for string and assigned as this property's
                // converter, so the identifier is read through it instead of through the options'
                // default.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = (global::System.Text.Json.Serialization.JsonConverter<string>)ExpandConverter(typeof(global::System.String), new global::CryptoExchange.Net.Converters.SystemTextJson.NumberStringConverter(), options, true),
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).BitcoinTalkThreadIdentifier,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).BitcoinTalkThreadIdentifier = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BitcoinTalkThreadIdentifier",
                JsonPropertyName = "bitcointalk_thread_identifier",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("BitcoinTalkThreadIdentifier", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // No nullability flags are set here, so the identifier may end up null.
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info8);

            // The entries for the telegram, subreddit and snapshot members use the default string
            // reader and no nullability flags. A JSON null is accepted and stored as null.
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).TelegramChannelIdentifier,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).TelegramChannelIdentifier = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TelegramChannelIdentifier",
                JsonPropertyName = "telegram_channel_identifier",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("TelegramChannelIdentifier", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info9);

            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).SubredditUrl,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).SubredditUrl = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SubredditUrl",
                JsonPropertyName = "subreddit_url",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("SubredditUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info10);

            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).SnapshotUrl,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).SnapshotUrl = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SnapshotUrl",
                JsonPropertyName = "snapshot_url",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("SnapshotUrl", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info11);

            // RepoUrls is a dictionary from a repository host key to a sequence of links. For
            // example, {"x":["a","b"],"y":[]} gives two keys, the second with no links. Values are
            // typed as IEnumerable<string>, so the reader chooses the concrete collection.
            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).RepoUrls,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoLinks)obj).RepoUrls = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RepoUrls",
                JsonPropertyName = "repos_url",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetProperty("RepoUrls", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Keys must be JSON strings. A duplicate key in the payload is handled by the
            // dictionary converter from the options, not here.
            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>>(options, info12);
            // Non-nullable, so under annotation checks a null dictionary is rejected. An empty
            // object is accepted and gives an empty dictionary.
            properties[12].IsGetNullable = false;
            properties[12].IsSetNullable = false;

            // Entry order follows the array indexes, and serialization writes members in this
            // order.
            return properties;
        }
    }
}
