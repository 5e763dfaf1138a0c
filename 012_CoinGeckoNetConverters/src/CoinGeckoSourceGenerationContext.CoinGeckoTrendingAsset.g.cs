namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoTrendingAssetPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array holds one entry per serialized member and its length must match the
            // entries filled below. The slot order is the order the serializer uses for
            // metadata-driven writes, so adding or removing a member of CoinGeckoTrendingAsset
            // means changing this count and every index after it.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[11];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Id,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Id = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
            // Id is declared non-nullable, so when nullable reference annotations are respected,
            // reading or writing a JSON null for "id" is rejected rather than silently producing a
            // null string.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).AssetId,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).AssetId = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AssetId",
                JsonPropertyName = "coin_id",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("AssetId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Int32), global::System.Array.Empty<global::System.Type>(), null),
            };
            // AssetId is a plain Int32 read from "coin_id", so a missing value leaves it at 0 and
            // a null or out-of-range number fails deserialization. It has no nullability flags
            // because a value type cannot hold null.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Name,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Name = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info2);
            // Name follows the same non-null rule as Id. The image links and slug further down
            // carry no such flags, so they may come back null without error.
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Symbol,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Symbol = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Symbol",
                JsonPropertyName = "symbol",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("Symbol", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info3);
            // Symbol is non-null in both directions, matching Id and Name.
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Int32>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).MarketCapRank,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).MarketCapRank = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "MarketCapRank",
                JsonPropertyName = "market_cap_rank",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("MarketCapRank", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<global::System.Int32>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // MarketCapRank is Nullable<Int32>, so the service may send null or omit
            // "market_cap_rank" for an unranked asset, and the property then stays null rather
            // than 0.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.Int32>>(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).ThumbnailImage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).ThumbnailImage = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ThumbnailImage",
                JsonPropertyName = "thumb",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("ThumbnailImage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            // ThumbnailImage, SmallImage, LargeImage and Slug are strings with no nullability
            // flags set, so null is accepted both when reading and when writing.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).SmallImage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).SmallImage = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "SmallImage",
                JsonPropertyName = "small",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("SmallImage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info6);
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).LargeImage,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).LargeImage = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "LargeImage",
                JsonPropertyName = "large",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("LargeImage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info7);
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Slug,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Slug = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Slug",
                JsonPropertyName = "slug",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("Slug", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info8);
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Decimal>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).PriceBtc,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).PriceBtc = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PriceBtc",
                JsonPropertyName = "price_btc",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("PriceBtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Nullable<global::System.Decimal>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // PriceBtc is Nullable<Decimal>, which keeps the many fractional digits of a price
            // quoted in bitcoin without the rounding a double would add. A null "price_btc" maps
            // to a null property.
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.Decimal>>(options, info9);
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset),
                Converter = null,
                Getter = static obj => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Score,
                Setter = static (obj, value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset)obj).Score = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Score",
                JsonPropertyName = "score",
                AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset).GetProperty("Score", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Int32), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Score is a required Int32 in the same way as AssetId, so an absent "score" reads as
            // 0.
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info10);
            return properties;
        }
        /// <summary>
        /// This is the fast-path writer. It emits the same eleven JSON names, in the same order, as
        /// the metadata above, so a renamed member or JSON name has to be changed in both places or
        /// the two ways of writing will disagree.
        /// </summary>
        private void CoinGeckoTrendingAssetSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset? value)
        {
            // A null asset is written as a JSON null literal instead of an empty object, so a null
            // element inside an array stays null when it is read back.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            // The string members are written straight from the property. A null reference reaches
            // WriteString and comes out as a JSON null, so the non-null rule on Id, Name and
            // Symbol is enforced only when reading metadata-driven input, not here.
            writer.WriteString(PropName_id, value.Id);
            writer.WriteNumber(PropName_coin_id, value.AssetId);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_symbol, value.Symbol);
            // Nullable members go through the serializer with their own type info instead of
            // WriteNumber, because WriteNumber has no null overload. The property name must be
            // written first so the value that follows, a number or null, lands under
            // "market_cap_rank".
            writer.WritePropertyName(PropName_market_cap_rank);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.MarketCapRank, NullableInt32);
            writer.WriteString(PropName_thumb, value.ThumbnailImage);
            writer.WriteString(PropName_small, value.SmallImage);
            writer.WriteString(PropName_large, value.LargeImage);
            writer.WriteString(PropName_slug, value.Slug);
            writer.WritePropertyName(PropName_price_btc);
            // The decimal is written through NullableDecimal for the same reason, so a null price
            // becomes "price_btc": null rather than being left out.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.PriceBtc, NullableDecimal);
            // Score and AssetId are non-nullable and are always written as numbers, 0 included.
            writer.WriteNumber(PropName_score, value.Score);
            writer.WriteEndObject();
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset[]> CoinGeckoTrendingAssetArray
        {
            // The array type info is resolved once through Options and cached in the field.
            // Concurrent first calls may each resolve it, but they resolve the same type, so any
            // of the results can be kept.
            get => _CoinGeckoTrendingAssetArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset[]));
        }
    }
}
