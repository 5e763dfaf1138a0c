#pragma warning disable IL2026, IL3050
namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Builds the System.Text.Json metadata for CoinGeckoExchangeDerivative, one
        /// JsonPropertyInfo per serialized property, so the type can be read and written without
        /// reflection-based discovery. Each getter and setter casts the object to
        /// CoinGeckoExchangeDerivative, so these infos are only valid on that declaring type.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoExchangeDerivativePropInit(System.Text.Json.JsonSerializerOptions options)
        {
            // The size must equal the number of entries filled below. With twelve properties the
            // indices run 0 to 11; a smaller array throws on the last store, and a larger one
            // leaves null slots in the returned array.
            var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[12];

            // Converter = null means the converter for string is resolved from the options and
            // context. IgnoreCondition default means the property is written even when its value
            // is null.
            var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Name,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Name = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("Name", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            // The slot index only orders the properties in the returned array. JSON is matched by
            // JsonPropertyName, so "name" binds to Name wherever it sits, but the index and its
            // info variable must stay in step.
            properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Name is declared as a non-nullable string, so both flags are cleared. With nullable
            // reference type checks enabled in the options, a JSON null for "name" is then
            // rejected rather than stored, and a null value is reported on write.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Id,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Id = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = "id",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("Id", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // Same non-null rule as Name: a null "id" fails only when the options enforce nullable
            // annotations. Otherwise the flags are only recorded and a null passes through.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).OpenInterestBtc,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).OpenInterestBtc = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "OpenInterestBtc",
                JsonPropertyName = "open_interest_btc",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("OpenInterestBtc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            // No nullability flags are set here because decimal? is a value type. A JSON null
            // becomes a null OpenInterestBtc, and a missing "open_interest_btc" leaves the
            // property at its default.
            properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<decimal?>(options, info2);

            var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<decimal?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).TradeVolume24hBtc,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).TradeVolume24hBtc = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "TradeVolume24hBtc",
                JsonPropertyName = "trade_volume_24h_btc",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("TradeVolume24hBtc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(decimal?), System.Array.Empty<System.Type>(), null),
            };
            // "trade_volume_24h_btc" follows the same rule as open interest. Because
            // NumberHandling is default, the value must be a JSON number; a quoted number such as
            // "12.5" fails unless the options allow reading numbers from strings.
            properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<decimal?>(options, info3);

            var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).NumberOfPerpetualPairs,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).NumberOfPerpetualPairs = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NumberOfPerpetualPairs",
                JsonPropertyName = "number_of_perpetual_pairs",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("NumberOfPerpetualPairs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(int), System.Array.Empty<System.Type>(), null),
            };
            // int is not nullable, so a JSON null for "number_of_perpetual_pairs" cannot be stored
            // and deserialization fails. A fractional or out-of-range value such as 1.5 or
            // 3000000000 also fails instead of being rounded or clamped.
            properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info4);

            var info5 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).NumberOfFuturesPairs,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).NumberOfFuturesPairs = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "NumberOfFuturesPairs",
                JsonPropertyName = "number_of_futures_pairs",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("NumberOfFuturesPairs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(int), System.Array.Empty<System.Type>(), null),
            };
            // The futures pair count has the same int limits as the perpetual count: null,
            // fractions and values past Int32 range are rejected.
            properties[5] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info5);

            var info6 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Image,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Image = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Image",
                JsonPropertyName = "image",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("Image", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[6] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);
            // Image is treated as non-nullable like Name and Id. Country and Description are
            // handled separately and differ from each other.
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            var info7 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).YearEstablished,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).YearEstablished = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "YearEstablished",
                JsonPropertyName = "year_established",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("YearEstablished", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(int?), System.Array.Empty<System.Type>(), null),
            };
            // YearEstablished is int?, so a null or absent "year_established" yields null rather
            // than a failure. A non-integral number is still rejected.
            properties[7] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int?>(options, info7);

            var info8 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Country,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Country = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Country",
                JsonPropertyName = "country",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("Country", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            // Unlike the other string properties, Country gets no IsGetNullable or IsSetNullable
            // override. It keeps the library's default and accepts null even when nullable
            // annotations are enforced.
            properties[8] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info8);

            var info9 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Description,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Description = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Description",
                JsonPropertyName = "description",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("Description", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[9] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info9);
            // Description is marked non-nullable. A JSON null for "description" fails only when
            // the options respect nullable annotations.
            properties[9].IsGetNullable = false;
            properties[9].IsSetNullable = false;

            var info10 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Url,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Url = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Url",
                JsonPropertyName = "url",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("Url", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[10] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info10);
            // Url has the same non-null marking as Name, Id, Image and Description.
            properties[10].IsGetNullable = false;
            properties[10].IsSetNullable = false;

            var info11 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative),
                Converter = null,
                Getter = static obj => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Tickers,
                Setter = static (obj, value) => ((CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative)obj).Tickers = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Tickers",
                JsonPropertyName = "tickers",
                AttributeProviderFactory = static () => typeof(CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative).GetProperty("Tickers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]), System.Array.Empty<System.Type>(), null),
            };
            // The tickers array also keeps the default nullability, so a null "tickers" is stored
            // as null rather than as an empty array. Each element is converted with the metadata
            // registered for CoinGeckoDerivativeTicker, since Converter is left null.
            properties[11] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]>(options, info11);

            // The returned array belongs to the caller, which builds the type's JsonTypeInfo from
            // it. The method builds a fresh array on each call and caches nothing itself.
            return properties;
        }
    }
}
