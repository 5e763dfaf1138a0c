namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes one derivative ticker as a JSON object without reflection. A null ticker becomes
        /// a JSON null, so a null element inside an array stays in place rather than being dropped.
        /// </summary>
        private void CoinGeckoDerivativeTickerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Properties are written in a fixed order. Every property is always emitted, so
            // readers see explicit nulls instead of missing keys.
            writer.WriteStartObject();
            writer.WriteString(PropName_symbol, value.Symbol);
            writer.WriteString(PropName_base, value.Base);
            writer.WriteString(PropName_target, value.Target);
            writer.WriteString(PropName_coin_id, value.CoinId);
            writer.WriteString(PropName_target_coin_id, value.TargetCoinId);
            writer.WriteString(PropName_trade_url, value.TradeUrl);
            writer.WriteString(PropName_contract_type, value.ContractType);
            writer.WritePropertyName(PropName_last);
            // Nullable decimals go through the NullableDecimal metadata, so a missing value is
            // written as null rather than zero.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.LastPrice, NullableDecimal);
            writer.WritePropertyName(PropName_h24_percentage_change);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.H24PercentageChange, NullableDecimal);
            writer.WritePropertyName(PropName_index);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.IndexPrice, NullableDecimal);
            writer.WritePropertyName(PropName_index_basis_percentage);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.IndexBasisPercentage, NullableDecimal);
            writer.WritePropertyName(PropName_bid_ask_spread);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.BidAskSpread, NullableDecimal);
            writer.WritePropertyName(PropName_funding_rate);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.FundingRate, NullableDecimal);
            writer.WritePropertyName(PropName_open_interest_usd);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.OpenInterestUsd, NullableDecimal);
            writer.WritePropertyName(PropName_h24_volume);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.H24Volume, NullableDecimal);
            writer.WritePropertyName(PropName_converted_volume);
            // The converted volume and last price maps use the dictionary writer directly, keeping
            // the same null handling for each entry.
            DictionaryStringNullableDecimalSerializeHandler(writer, value.ConvertedVolume);
            writer.WritePropertyName(PropName_converted_last);
            DictionaryStringNullableDecimalSerializeHandler(writer, value.ConvertedLast);
            // LastTradeTime is written as a raw string rather than parsed into a date, unlike
            // ExpireTime below.
            writer.WriteString(PropName_last_traded, value.LastTradeTime);
            writer.WritePropertyName(PropName_expired_at);
            // ExpireTime uses the NullableDateTime metadata, so its date format follows the
            // resolver's options.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.ExpireTime, NullableDateTime);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The associated <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo{T}"/> for <see cref="global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]> CoinGeckoDerivativeTickerArray => _CoinGeckoDerivativeTickerArray ?? (_CoinGeckoDerivativeTickerArray = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[])));
        /// <summary>
        /// Builds array metadata for tickers. ObjectCreator is null because only a serialize
        /// handler is supplied here.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]> Create_CoinGeckoDerivativeTickerArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered at runtime in the options takes precedence over the generated
            // metadata. In that case the generated handlers are skipped entirely.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]> objectInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = CoinGeckoDerivativeTickerArraySerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo(options, objectInfo);
                // Clearing NumberHandling leaves number reading and writing to the options or the
                // element metadata.
                jsonTypeInfo.NumberHandling = null;
            }

            // Marking this context as the originating resolver ties the metadata to this context,
            // including metadata that came from a runtime converter.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes each element in index order through the element handler, so an empty array
        /// becomes [] and a null array becomes null.
        /// </summary>
        private void CoinGeckoDerivativeTickerArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Length; i++)
            {
                CoinGeckoDerivativeTickerSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// The associated <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo{T}"/> for <see cref="global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData> CoinGeckoDeveloperData => _CoinGeckoDeveloperData ?? (_CoinGeckoDeveloperData = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData)));
        /// <summary>
        /// Builds object metadata for developer data, which is created through its parameterless
        /// constructor. Properties are filled in after construction.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData> Create_CoinGeckoDeveloperData(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData>? jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData> objectInfo = new()
                {
                    ObjectCreator = () => new global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CoinGeckoDeveloperDataPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CoinGeckoDeveloperDataSerializeHandler
                };

                // The metadata is created for the options passed in, so a different options
                // instance gets its own copy.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
