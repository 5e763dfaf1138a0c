using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using CoinGecko.Net.Objects.Models;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
    {
        /// <summary>
        /// The metadata is resolved through Options on first access and cached in the field, so
        /// later reads skip the lookup; the cast holds because the registered type is exactly this
        /// array type.
        /// </summary>
        public JsonTypeInfo<ItemWrapper<CoinGeckoTrendingAsset>[]> ItemWrapperCoinGeckoTrendingAssetArray => _ItemWrapperCoinGeckoTrendingAssetArray ??= (JsonTypeInfo<ItemWrapper<CoinGeckoTrendingAsset>[]>)Options.GetTypeInfo(typeof(ItemWrapper<CoinGeckoTrendingAsset>[]));

        private JsonTypeInfo<ItemWrapper<CoinGeckoTrendingAsset>[]> Create_ItemWrapperCoinGeckoTrendingAssetArray(JsonSerializerOptions options)
        {
            // A converter registered in the options at runtime for this type takes precedence;
            // only when none exists is array metadata built from the handlers below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<ItemWrapper<CoinGeckoTrendingAsset>[]>(options, out JsonTypeInfo<ItemWrapper<CoinGeckoTrendingAsset>[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<ItemWrapper<CoinGeckoTrendingAsset>[]> values = new JsonCollectionInfoValues<ItemWrapper<CoinGeckoTrendingAsset>[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = ItemWrapperCoinGeckoTrendingAssetArraySerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<ItemWrapper<CoinGeckoTrendingAsset>>(options, values);
                // A null NumberHandling means the handling set on the options applies, so quoted
                // numbers are accepted only if the options allow them.
                jsonTypeInfo.NumberHandling = null;
            }

            // Stamping this context as the originating resolver ties the metadata to it, whether
            // it was built here or taken from a runtime custom converter registered in the
            // options.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes one wrapper as {"item": ...}. A null wrapper becomes JSON null rather than an
        /// empty object, so null array slots round-trip as null.
        /// </summary>
        private void ItemWrapperCoinGeckoTrendingAssetSerializeHandler(Utf8JsonWriter writer, ItemWrapper<CoinGeckoTrendingAsset>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(PropName_item);
            // The inner asset handler receives a null Item as well, and the outcome then depends
            // on that handler.
            CoinGeckoTrendingAssetSerializeHandler(writer, value.Item);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Fast-path writer for the array. A null array is written as null and an empty array as
        /// [], never omitted.
        /// </summary>
        private void ItemWrapperCoinGeckoTrendingAssetArraySerializeHandler(Utf8JsonWriter writer, ItemWrapper<CoinGeckoTrendingAsset>[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                // Elements are written in index order, so the output order matches the array.
                ItemWrapperCoinGeckoTrendingAssetSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        public JsonTypeInfo<Dictionary<string, decimal?>> DictionaryStringNullableDecimal => _DictionaryStringNullableDecimal ??= (JsonTypeInfo<Dictionary<string, decimal?>>)Options.GetTypeInfo(typeof(Dictionary<string, decimal?>));

        private JsonTypeInfo<Dictionary<string, decimal?>> Create_DictionaryStringNullableDecimal(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Dictionary<string, decimal?>>(options, out JsonTypeInfo<Dictionary<string, decimal?>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<Dictionary<string, decimal?>> values = new JsonCollectionInfoValues<Dictionary<string, decimal?>>
                {
                    ObjectCreator = static () => {
                        // Reading fills a fresh dictionary with the default comparer, so keys are
                        // case-sensitive and a repeated key in the input is handled by the
                        // library's dictionary rules.
                        return new Dictionary<string, decimal?>();

                    },
                    SerializeHandler = DictionaryStringNullableDecimalSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, decimal?>, string, decimal?>(options, values);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Keys are written as given and in enumeration order; an empty dictionary becomes {}.
        /// </summary>
        private void DictionaryStringNullableDecimalSerializeHandler(Utf8JsonWriter writer, Dictionary<string, decimal?>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            foreach (KeyValuePair<string, decimal?> entry in value)
            {
                // The key is written before its value, and the pair must stay in this order or the
                // writer rejects the value.
                writer.WritePropertyName(entry.Key);
                // Null values go through the NullableDecimal metadata so a null price is written
                // as JSON null; the non-nullable dictionary below can write each entry directly
                // with WriteNumber instead.
                JsonSerializer.Serialize(writer, entry.Value, NullableDecimal);

            }

            writer.WriteEndObject();
        }
        public JsonTypeInfo<Dictionary<string, decimal>> DictionaryStringDecimal => _DictionaryStringDecimal ??= (JsonTypeInfo<Dictionary<string, decimal>>)Options.GetTypeInfo(typeof(Dictionary<string, decimal>));

        private JsonTypeInfo<Dictionary<string, decimal>> Create_DictionaryStringDecimal(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Dictionary<string, decimal>>(options, out JsonTypeInfo<Dictionary<string, decimal>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<Dictionary<string, decimal>> values = new JsonCollectionInfoValues<Dictionary<string, decimal>>
                {
                    ObjectCreator = static () => {
                        return new Dictionary<string, decimal>();

                    },
                    SerializeHandler = DictionaryStringDecimalSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, decimal>, string, decimal>(options, values);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void DictionaryStringDecimalSerializeHandler(Utf8JsonWriter writer, Dictionary<string, decimal>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            foreach (KeyValuePair<string, decimal> entry in value)
            {
                // WriteNumber writes the name and value in one call, so the decimal keeps its full
                // precision, such as 0.000123 written as 0.000123.
                writer.WriteNumber(entry.Key, entry.Value);

            }

            writer.WriteEndObject();
        }
        public JsonTypeInfo<Dictionary<string, CoinGeckoExchangeRate>> DictionaryStringCoinGeckoExchangeRate => _DictionaryStringCoinGeckoExchangeRate ??= (JsonTypeInfo<Dictionary<string, CoinGeckoExchangeRate>>)Options.GetTypeInfo(typeof(Dictionary<string, CoinGeckoExchangeRate>));

        private JsonTypeInfo<Dictionary<string, CoinGeckoExchangeRate>> Create_DictionaryStringCoinGeckoExchangeRate(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Dictionary<string, CoinGeckoExchangeRate>>(options, out JsonTypeInfo<Dictionary<string, CoinGeckoExchangeRate>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<Dictionary<string, CoinGeckoExchangeRate>> values = new JsonCollectionInfoValues<Dictionary<string, CoinGeckoExchangeRate>>
                {
                    ObjectCreator = static () => {
                        return new Dictionary<string, CoinGeckoExchangeRate>();

                    },
                    SerializeHandler = DictionaryStringCoinGeckoExchangeRateSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, CoinGeckoExchangeRate>, string, CoinGeckoExchangeRate>(options, values);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void DictionaryStringCoinGeckoExchangeRateSerializeHandler(Utf8JsonWriter writer, Dictionary<string, CoinGeckoExchangeRate>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            foreach (KeyValuePair<string, CoinGeckoExchangeRate> entry in value)
            {
                writer.WritePropertyName(entry.Key);
                // The exchange-rate handler is called directly instead of going through
                // JsonSerializer, which keeps the whole object on the same fast path.
                CoinGeckoExchangeRateSerializeHandler(writer, entry.Value);

            }

            writer.WriteEndObject();
        }
        public JsonTypeInfo<Dictionary<string, CoinGeckoPlatform>> DictionaryStringCoinGeckoPlatform => _DictionaryStringCoinGeckoPlatform ??= (JsonTypeInfo<Dictionary<string, CoinGeckoPlatform>>)Options.GetTypeInfo(typeof(Dictionary<string, CoinGeckoPlatform>));

        private JsonTypeInfo<Dictionary<string, CoinGeckoPlatform>> Create_DictionaryStringCoinGeckoPlatform(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Dictionary<string, CoinGeckoPlatform>>(options, out JsonTypeInfo<Dictionary<string, CoinGeckoPlatform>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<Dictionary<string, CoinGeckoPlatform>> values = new JsonCollectionInfoValues<Dictionary<string, CoinGeckoPlatform>>
                {
                    ObjectCreator = static () => {
                        return new Dictionary<string, CoinGeckoPlatform>();

                    },
                    SerializeHandler = DictionaryStringCoinGeckoPlatformSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, CoinGeckoPlatform>, string, CoinGeckoPlatform>(options, values);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void DictionaryStringCoinGeckoPlatformSerializeHandler(Utf8JsonWriter writer, Dictionary<string, CoinGeckoPlatform>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            foreach (KeyValuePair<string, CoinGeckoPlatform> entry in value)
            {
                writer.WritePropertyName(entry.Key);
                // The platform entries reuse the platform handler in the same way, so a null
                // platform value is written as that handler writes it.
                CoinGeckoPlatformSerializeHandler(writer, entry.Value);

            }

            writer.WriteEndObject();
        }
        public JsonTypeInfo<Dictionary<string, Dictionary<string, decimal?>>> DictionaryStringDictionaryStringNullableDecimal => _DictionaryStringDictionaryStringNullableDecimal ??= (JsonTypeInfo<Dictionary<string, Dictionary<string, decimal?>>>)Options.GetTypeInfo(typeof(Dictionary<string, Dictionary<string, decimal?>>));

        private JsonTypeInfo<Dictionary<string, Dictionary<string, decimal?>>> Create_DictionaryStringDictionaryStringNullableDecimal(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<Dictionary<string, Dictionary<string, decimal?>>>(options, out JsonTypeInfo<Dictionary<string, Dictionary<string, decimal?>>> jsonTypeInfo))
            {
                JsonCollectionInfoValues<Dictionary<string, Dictionary<string, decimal?>>> values = new JsonCollectionInfoValues<Dictionary<string, Dictionary<string, decimal?>>>
                {
                    ObjectCreator = static () => {
                        return new Dictionary<string, Dictionary<string, decimal?>>();

                    },
                    SerializeHandler = DictionaryStringDictionaryStringNullableDecimalSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, Dictionary<string, decimal?>>, string, Dictionary<string, decimal?>>(options, values);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Nested price map, such as {"bitcoin":{"usd":1.5,"eur":null}}; each inner map goes
        /// through the nullable-decimal writer, so a null inner map becomes null.
        /// </summary>
        private void DictionaryStringDictionaryStringNullableDecimalSerializeHandler(Utf8JsonWriter writer, Dictionary<string, Dictionary<string, decimal?>>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            foreach (KeyValuePair<string, Dictionary<string, decimal?>> entry in value)
            {
                writer.WritePropertyName(entry.Key);
                // Calling the inner handler directly skips resolving metadata again for every
                // outer entry.
                DictionaryStringNullableDecimalSerializeHandler(writer, entry.Value);

            }

            writer.WriteEndObject();
        }
        /// <summary>
        /// Only this accessor appears for the string-list map, and the metadata is resolved from
        /// Options on first use like the accessors above.
        /// </summary>
        public JsonTypeInfo<Dictionary<string, IEnumerable<string>>> DictionaryStringIEnumerableString => _DictionaryStringIEnumerableString ??= (JsonTypeInfo<Dictionary<string, IEnumerable<string>>>)Options.GetTypeInfo(typeof(Dictionary<string, IEnumerable<string>>));
    }
}
