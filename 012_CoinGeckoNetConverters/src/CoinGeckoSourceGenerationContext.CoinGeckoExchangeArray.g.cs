using CoinGecko.Net.Objects.Models;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
        /// <summary>
        /// Fast-path writer for one exchange. Every property is always emitted, in this fixed
        /// order, and nulls are written out rather than skipped.
        /// </summary>
        private void CoinGeckoExchangeSerializeHandler(Utf8JsonWriter writer, CoinGeckoExchange? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            writer.WritePropertyName(PropName_year_established);
            // Nullable values go through JsonSerializer with the shared NullableInt32 metadata, so
            // a missing year is written as JSON null and the key is still present.
            JsonSerializer.Serialize(writer, value.YearEstablished, NullableInt32);
            writer.WriteString(PropName_country, value.Country);
            writer.WriteString(PropName_description, value.Description);
            writer.WriteString(PropName_url, value.Url);
            writer.WriteString(PropName_image, value.Image);
            writer.WritePropertyName(PropName_has_trading_incentive);
            JsonSerializer.Serialize(writer, value.HasTradingIncentive, NullableBoolean);
            writer.WritePropertyName(PropName_trust_score);
            JsonSerializer.Serialize(writer, value.TrustScore, NullableInt32);
            writer.WritePropertyName(PropName_trust_score_rank);
            JsonSerializer.Serialize(writer, value.TrustScoreRank, NullableInt32);
            writer.WritePropertyName(PropName_trade_volume_24h_btc);
            // Volumes are decimals, so amounts in BTC keep their full precision instead of being
            // rounded through a double.
            JsonSerializer.Serialize(writer, value.TradeVolume24hBtc, NullableDecimal);
            writer.WritePropertyName(PropName_trade_volume_24h_btc_normalized);
            JsonSerializer.Serialize(writer, value.TradeVolume24hBtcNormalized, NullableDecimal);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Resolved once through Options and cached in the backing field.
        /// </summary>
        public JsonTypeInfo<CoinGeckoExchange[]> CoinGeckoExchangeArray => _CoinGeckoExchangeArray ??= (JsonTypeInfo<CoinGeckoExchange[]>)Options.GetTypeInfo(typeof(CoinGeckoExchange[]));

        private JsonTypeInfo<CoinGeckoExchange[]> Create_CoinGeckoExchangeArray(JsonSerializerOptions options)
        {
            // A converter registered at runtime on the options takes precedence, and in that case
            // the generated handlers below are bypassed.
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoExchange[]>(options, out JsonTypeInfo<CoinGeckoExchange[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<CoinGeckoExchange[]> objectInfo = new JsonCollectionInfoValues<CoinGeckoExchange[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoExchangeArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both paths so the returned metadata is tied to this context, whichever branch
            // produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// An empty array yields [] and a null array yields null, so callers can tell the two
        /// apart.
        /// </summary>
        private void CoinGeckoExchangeArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoExchange[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                // Each element reuses the single-object writer, so a null entry becomes null
                // inside the array instead of ending it.
                CoinGeckoExchangeSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }
        public JsonTypeInfo<CoinGeckoExchangeDerivative> CoinGeckoExchangeDerivative => _CoinGeckoExchangeDerivative ??= (JsonTypeInfo<CoinGeckoExchangeDerivative>)Options.GetTypeInfo(typeof(CoinGeckoExchangeDerivative));

        private JsonTypeInfo<CoinGeckoExchangeDerivative> Create_CoinGeckoExchangeDerivative(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoExchangeDerivative>(options, out JsonTypeInfo<CoinGeckoExchangeDerivative> jsonTypeInfo))
            {
                JsonObjectInfoValues<CoinGeckoExchangeDerivative> objectInfo = new JsonObjectInfoValues<CoinGeckoExchangeDerivative>
                {
                    ObjectCreator = static () => new CoinGeckoExchangeDerivative(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoExchangeDerivativePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(CoinGeckoExchangeDerivative).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = CoinGeckoExchangeDerivativeSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
