#nullable enable annotations

#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#pragma warning disable SA1118 // Parameter should not span multiple lines

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoCommunityDataPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).FacebookLikes,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).FacebookLikes = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FacebookLikes",
                JsonPropertyName = "facebook_likes",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData).GetProperty("FacebookLikes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<int>>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<decimal>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).RedditAveragePostsPer48h,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).RedditAveragePostsPer48h = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "RedditAveragePostsPer48h",
                JsonPropertyName = "reddit_average_posts_48h",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData).GetProperty("RedditAveragePostsPer48h", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<decimal>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<decimal>>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<decimal>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).RedditAverageCommentsPer48h,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).RedditAverageCommentsPer48h = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "RedditAverageCommentsPer48h",
                JsonPropertyName = "reddit_average_comments_48h",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData).GetProperty("RedditAverageCommentsPer48h", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<decimal>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<decimal>>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).RedditSubscribers,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).RedditSubscribers = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "RedditSubscribers",
                JsonPropertyName = "reddit_subscribers",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData).GetProperty("RedditSubscribers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<int>>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<decimal>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).RedditActiveAccounts48h,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).RedditActiveAccounts48h = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "RedditActiveAccounts48h",
                JsonPropertyName = "reddit_accounts_active_48h",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData).GetProperty("RedditActiveAccounts48h", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<decimal>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<decimal>>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<int>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData),
                Converter = null,
                Getter = static (obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).TelegramChannelUserCount,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData)obj).TelegramChannelUserCount = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "TelegramChannelUserCount",
                JsonPropertyName = "telegram_channel_user_count",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData).GetProperty("TelegramChannelUserCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<int>>(options, info5);

            return properties;
        }

        private void CoinGeckoCommunityDataSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName(PropName_facebook_likes);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.FacebookLikes, NullableInt32);

            writer.WritePropertyName(PropName_reddit_average_posts_48h);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.RedditAveragePostsPer48h, NullableDecimal);

            writer.WritePropertyName(PropName_reddit_average_comments_48h);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.RedditAverageCommentsPer48h, NullableDecimal);

            writer.WritePropertyName(PropName_reddit_subscribers);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.RedditSubscribers, NullableInt32);

            writer.WritePropertyName(PropName_reddit_accounts_active_48h);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.RedditActiveAccounts48h, NullableDecimal);

            writer.WritePropertyName(PropName_telegram_channel_user_count);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.TelegramChannelUserCount, NullableInt32);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]> CoinGeckoCommunityDataArray
        {
            get => _CoinGeckoCommunityDataArray ?? (_CoinGeckoCommunityDataArray = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[])));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]> Create_CoinGeckoCommunityDataArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoCommunityDataArraySerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoCommunityDataArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData?[]? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoCommunityDataSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset> CoinGeckoCompanyAsset
        {
            get => _CoinGeckoCompanyAsset ?? (_CoinGeckoCompanyAsset = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset> Create_CoinGeckoCompanyAsset(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset>
                {
                    ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (_) => CoinGeckoCompanyAssetPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CoinGeckoCompanyAssetSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
