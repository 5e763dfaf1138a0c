using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable CS8073
#pragma warning disable CA1307
#pragma warning disable CA1309
#pragma warning disable CA1311
#pragma warning disable CA1869
#nullable enable

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
        /// <summary>
        /// Writes one exchange derivative as a JSON object with a fixed property order, without
        /// reflection; a null instance becomes a JSON null rather than an empty object.
        /// </summary>
        private void CoinGeckoExchangeDerivativeSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_id, value.Id);
            writer.WritePropertyName(PropName_open_interest_btc);
            // Nullable decimals go through the serializer with the NullableDecimal metadata so a
            // missing value is written as null instead of being skipped or turned into zero.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.OpenInterestBtc, NullableDecimal);
            writer.WritePropertyName(PropName_trade_volume_24h_btc);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.TradeVolume24hBtc, NullableDecimal);
            // The pair counts are written directly as numbers, so they always appear, even when
            // zero.
            writer.WriteNumber(PropName_number_of_perpetual_pairs, value.NumberOfPerpetualPairs);
            writer.WriteNumber(PropName_number_of_futures_pairs, value.NumberOfFuturesPairs);
            writer.WriteString(PropName_image, value.Image);
            writer.WritePropertyName(PropName_year_established);
            // YearEstablished is nullable as well and is written as null when unknown, using the
            // NullableInt32 metadata.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.YearEstablished, NullableInt32);
            writer.WriteString(PropName_country, value.Country);
            writer.WriteString(PropName_description, value.Description);
            writer.WriteString(PropName_url, value.Url);
            writer.WritePropertyName(PropName_tickers);
            // Tickers are written inline by the array handler, which writes null for a null array
            // and [] for an empty one.
            CoinGeckoDerivativeTickerArraySerializeHandler(writer, value.Tickers);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]> CoinGeckoExchangeDerivativeArray => _CoinGeckoExchangeDerivativeArray ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]));

        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]> Create_CoinGeckoExchangeDerivativeArray(JsonSerializerOptions options)
        {
            // A converter registered at runtime in the options takes precedence over the generated
            // metadata; in that case the handler below is not attached.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]> jsonTypeInfo))
            {
                // No ObjectCreator is given, so this metadata alone cannot build the array when
                // reading; only the serialize handler is supplied.
                JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoExchangeDerivativeArraySerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative>(options, collectionInfo);
                // Null here means the number handling from the options applies instead of a
                // per-type override.
                jsonTypeInfo.NumberHandling = null;
            }
            // The resolver is set on both paths so that the metadata, even when it comes from a
            // runtime converter, is tied to this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void CoinGeckoExchangeDerivativeArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                // Each element is written by the object handler, so a null element appears as null
                // inside the array, e.g. [{...},null].
                CoinGeckoExchangeDerivativeSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails> CoinGeckoExchangeDetails => _CoinGeckoExchangeDetails ??= (JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails));

        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails> Create_CoinGeckoExchangeDetails(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails>(options, out JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails> objectInfo = new()
                {
                    ObjectCreator = () => new global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoExchangeDetailsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = CoinGeckoExchangeDetailsSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0162
#pragma warning restore CS0219
#pragma warning restore CS8073
#pragma warning restore CA1307
#pragma warning restore CA1309
#pragma warning restore CA1311
#pragma warning restore CA1869
#nullable restore
