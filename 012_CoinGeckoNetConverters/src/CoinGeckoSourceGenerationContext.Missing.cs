// The members of CoinGeckoSourceGenerationContext that none of its generated pieces holds: the
// constructors, Default and the options, the lookup that the abstract GetTypeInfo asks for, and
// the helpers the pieces call. Written for this build; the pieces are built as they stand.
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using CoinGecko.Net.Objects.Models;

namespace CoinGecko.Net.Converters
{
    internal partial class CoinGeckoSourceGenerationContext
    {
        /// <summary>
        /// Shared default options. Default passes a copy of them to a context, and
        /// GeneratedSerializerOptions reports them, so this instance is never handed to a context
        /// constructor and never becomes bound to one.
        /// </summary>
        private static readonly JsonSerializerOptions s_defaultOptions = new();

        /// <summary>
        /// Null until Default is first read. After that, Default keeps returning this instance, so
        /// every caller of Default shares one context and the type infos its options cache.
        /// </summary>
        private static CoinGeckoSourceGenerationContext? s_default;

        /// <summary>
        /// The context over default options, shared by every client.
        /// </summary>
        public static CoinGeckoSourceGenerationContext Default => s_default ??= new CoinGeckoSourceGenerationContext(new JsonSerializerOptions(s_defaultOptions));

        /// <summary>
        /// Passes null to the base, so no options are bound up front. The base class then builds
        /// its own Options on first read, with this context as their resolver, and GetTypeInfo and
        /// the cached properties go through those.
        /// </summary>
        public CoinGeckoSourceGenerationContext()
            : base(null)
        {
        }

        /// <summary>
        /// The base binds the given options to this context as their type-info resolver. That is
        /// why Default hands it a fresh copy of s_defaultOptions rather than the shared instance.
        /// </summary>
        public CoinGeckoSourceGenerationContext(JsonSerializerOptions options)
            : base(options)
        {
        }

        /// <summary>
        /// The base class compares the options in use against this value to decide whether the
        /// serialize handlers given to MakeObjectInfo and MakeArrayInfo may write directly. Here
        /// that baseline is the default settings in s_defaultOptions, so options with other
        /// settings fall back to writing through property metadata.
        /// </summary>
        protected override JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Goes through Options rather than building metadata here. The options cache each type
        /// info, so the same instance comes back on later calls for the same type, and a converter
        /// registered on the options is honoured.
        /// </summary>
        public override JsonTypeInfo? GetTypeInfo(Type type)
        {
            // The boolean result can be ignored. On failure the out value is already null, and
            // null is what this method returns for a type the options cannot describe.
            Options.TryGetTypeInfo(type, out JsonTypeInfo? typeInfo);
            return typeInfo;
        }

        /// <summary>
        /// A converter on the options for the type wins over the metadata of this context; its type
        /// info is then a plain value info around that converter.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, [NotNullWhen(true)] out JsonTypeInfo<TJsonMetadataType>? jsonTypeInfo)
        {
            // Only converters registered in the options' Converters list are considered, in list
            // order. Converters from attributes and built-in converters take no part in this
            // check.
            JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                // The value info hands all reading and writing of the type to that converter. The
                // object creator, property list or serialize handler the caller would have built
                // are then never made.
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            // Clears the out value and reports false, so the caller goes on to build its own
            // metadata for the type.
            jsonTypeInfo = null;
            return false;
        }

        /// <summary>
        /// Returns the first converter whose CanConvert accepts the type, expanded if it is a
        /// factory, or null when none does. Example: with Converters [A for string, B a factory for
        /// arrays] and type string[], A says no and B says yes, so B's created converter is
        /// returned and later entries are never asked.
        /// </summary>
        private static JsonConverter? GetRuntimeConverterForType(Type type, JsonSerializerOptions options)
        {
            foreach (JsonConverter converter in options.Converters)
            {
                // CanConvert was just checked on this converter, so validation is turned off to
                // avoid asking the same question twice.
                if (converter.CanConvert(type))
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
            }

            return null;
        }

        /// <summary>
        /// Checks that the converter handles the type and turns a converter factory into the
        /// converter it makes for the type.
        /// </summary>
        private static JsonConverter ExpandConverter(Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true)
        {
            // Callers that have already confirmed CanConvert pass false. With the default of true,
            // a converter that rejects the type fails here instead of being used for a type it
            // does not handle.
            if (validateCanConvert && !converter.CanConvert(type))
                throw new InvalidOperationException($"The converter '{converter.GetType()}' cannot convert the type '{type}'.");

            // A factory cannot read or write values itself, so it is replaced by the concrete
            // converter it builds for this exact type and these options.
            if (converter is JsonConverterFactory factory)
            {
                // A factory that returns null for a type it claimed to convert is treated as an
                // error; the search does not fall through to later converters.
                converter = factory.CreateConverter(type, options)
                    ?? throw new InvalidOperationException($"The converter factory '{factory.GetType()}' made no converter for the type '{type}'.");
                // Only one level of expansion is done. A factory that produces another factory is
                // rejected rather than expanded again.
                if (converter is JsonConverterFactory)
                    throw new InvalidOperationException($"The converter factory '{factory.GetType()}' made another factory for the type '{type}'.");
            }

            // The result here is never a factory: it is either the original non-factory converter
            // or the one the factory produced.
            return converter;
        }

        // Type infos of the types that GetTypeInfo lists and no piece makes. Types whose properties no
        // piece names are empty models, so their metadata holds no properties.
        private JsonTypeInfo<CoinGeckoApiUsage[]> Create_CoinGeckoApiUsageArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoApiUsage>(options, null);
        /// <summary>
        /// An object info with an empty property list and no serialize handler. Reading creates a
        /// new instance with its constructor and, under default unmapped-member handling, skips
        /// every JSON member; writing produces {}.
        /// </summary>
        private JsonTypeInfo<CoinGeckoAsset> Create_CoinGeckoAsset(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoAsset>(options, _ => [], null);
        /// <summary>
        /// Array infos take only the element type and an optional handler. The element's own type
        /// info is resolved through the same options, so a converter registered for the element
        /// type still applies inside the array.
        /// </summary>
        private JsonTypeInfo<CoinGeckoAsset[]> Create_CoinGeckoAssetArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoAsset>(options, null);
        private JsonTypeInfo<CoinGeckoAssetDetails> Create_CoinGeckoAssetDetails(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoAssetDetails>(options, _ => [], null);
        private JsonTypeInfo<CoinGeckoAssetHistory[]> Create_CoinGeckoAssetHistoryArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoAssetHistory>(options, null);
        private JsonTypeInfo<CoinGeckoAssetPlatform> Create_CoinGeckoAssetPlatform(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoAssetPlatform>(options, _ => [], null);
        private JsonTypeInfo<CoinGeckoAssetPlatform[]> Create_CoinGeckoAssetPlatformArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoAssetPlatform>(options, null);
        private JsonTypeInfo<CoinGeckoCompanyHolding[]> Create_CoinGeckoCompanyHoldingArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoCompanyHolding>(options, null);
        private JsonTypeInfo<CoinGeckoDerivative> Create_CoinGeckoDerivative(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoDerivative>(options, _ => [], null);
        private JsonTypeInfo<CoinGeckoDerivative[]> Create_CoinGeckoDerivativeArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoDerivative>(options, null);
        /// <summary>
        /// Gets both property metadata, which reading uses, and a serialize handler, which writing
        /// may use when the options in use match GeneratedSerializerOptions. Otherwise writing
        /// falls back to the property metadata.
        /// </summary>
        private JsonTypeInfo<CoinGeckoDerivativeTicker> Create_CoinGeckoDerivativeTicker(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoDerivativeTicker>(options, _ => CoinGeckoDerivativeTickerPropInit(options), CoinGeckoDerivativeTickerSerializeHandler);
        private JsonTypeInfo<CoinGeckoDeveloperData[]> Create_CoinGeckoDeveloperDataArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoDeveloperData>(options, null);
        /// <summary>
        /// Like the ticker, the property-initializer lambda ignores its context argument and
        /// captures the options of the enclosing call instead.
        /// </summary>
        private JsonTypeInfo<CoinGeckoExchange> Create_CoinGeckoExchange(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoExchange>(options, _ => CoinGeckoExchangePropInit(options), CoinGeckoExchangeSerializeHandler);
        private JsonTypeInfo<CoinGeckoExchangeDetails[]> Create_CoinGeckoExchangeDetailsArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoExchangeDetails>(options, null);
        /// <summary>
        /// Uses CoinGeckoExchangeRatePropInit for its four members and
        /// CoinGeckoExchangeRateSerializeHandler, which writes those same four members in the same
        /// order. JSON from either write path therefore looks the same.
        /// </summary>
        private JsonTypeInfo<CoinGeckoExchangeRate> Create_CoinGeckoExchangeRate(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoExchangeRate>(options, _ => CoinGeckoExchangeRatePropInit(options), CoinGeckoExchangeRateSerializeHandler);
        private JsonTypeInfo<CoinGeckoExchangeRate[]> Create_CoinGeckoExchangeRateArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoExchangeRate>(options, null);
        /// <summary>
        /// Has properties but no handler, so reading and writing both go through the single Rates
        /// property and the array metadata behind it.
        /// </summary>
        private JsonTypeInfo<CoinGeckoExchangeRates> Create_CoinGeckoExchangeRates(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoExchangeRates>(options, _ => CoinGeckoExchangeRatesPropInit(options), null);
        private JsonTypeInfo<CoinGeckoExchangeRates[]> Create_CoinGeckoExchangeRatesArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoExchangeRates>(options, null);
        /// <summary>
        /// Five string members from CoinGeckoExchangeResultPropInit, plus a handler for the direct
        /// write path.
        /// </summary>
        private JsonTypeInfo<CoinGeckoExchangeResult> Create_CoinGeckoExchangeResult(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoExchangeResult>(options, _ => CoinGeckoExchangeResultPropInit(options), CoinGeckoExchangeResultSerializeHandler);
        private JsonTypeInfo<CoinGeckoGlobalData[]> Create_CoinGeckoGlobalDataArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoGlobalData>(options, null);
        /// <summary>
        /// An empty model with no handler. It is read as a freshly constructed instance and written
        /// as {} by the property-based path.
        /// </summary>
        private JsonTypeInfo<CoinGeckoGlobalDataWrapper> Create_CoinGeckoGlobalDataWrapper(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoGlobalDataWrapper>(options, _ => [], null);
        private JsonTypeInfo<CoinGeckoGlobalDataWrapper[]> Create_CoinGeckoGlobalDataWrapperArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoGlobalDataWrapper>(options, null);
        /// <summary>
        /// No properties, but a handler that writes null or {}. That is the same JSON the
        /// property-based path produces for an empty model, so both write paths agree.
        /// </summary>
        private JsonTypeInfo<CoinGeckoGlobalDefiData> Create_CoinGeckoGlobalDefiData(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoGlobalDefiData>(options, _ => [], CoinGeckoGlobalDefiDataSerializeHandler);
        private JsonTypeInfo<CoinGeckoGlobalDefiData[]> Create_CoinGeckoGlobalDefiDataArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoGlobalDefiData>(options, null);
        private JsonTypeInfo<CoinGeckoMarket[]> Create_CoinGeckoMarketArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoMarket>(options, null);
        private JsonTypeInfo<CoinGeckoMarketChart> Create_CoinGeckoMarketChart(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoMarketChart>(options, _ => [], null);
        private JsonTypeInfo<CoinGeckoMarketChart[]> Create_CoinGeckoMarketChartArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoMarketChart>(options, null);
        private JsonTypeInfo<CoinGeckoMarketChartValue> Create_CoinGeckoMarketChartValue(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoMarketChartValue>(options, _ => [], null);
        private JsonTypeInfo<CoinGeckoMarketChartValue[]> Create_CoinGeckoMarketChartValueArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoMarketChartValue>(options, null);
        private JsonTypeInfo<CoinGeckoMarketData[]> Create_CoinGeckoMarketDataArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoMarketData>(options, null);
        private JsonTypeInfo<CoinGeckoMarketDataBasic> Create_CoinGeckoMarketDataBasic(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoMarketDataBasic>(options, _ => [], null);
        private JsonTypeInfo<CoinGeckoMarketDataBasic[]> Create_CoinGeckoMarketDataBasicArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoMarketDataBasic>(options, null);
        private JsonTypeInfo<CoinGeckoMarketDataCategory> Create_CoinGeckoMarketDataCategory(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoMarketDataCategory>(options, _ => [], null);
        private JsonTypeInfo<CoinGeckoMarketDataCategory[]> Create_CoinGeckoMarketDataCategoryArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoMarketDataCategory>(options, null);
        private JsonTypeInfo<CoinGeckoNft[]> Create_CoinGeckoNftArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoNft>(options, null);
        /// <summary>
        /// Same shape as the DeFi data entry: an empty property list paired with a handler that
        /// writes only null or {}.
        /// </summary>
        private JsonTypeInfo<CoinGeckoNftDate> Create_CoinGeckoNftDate(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoNftDate>(options, _ => [], CoinGeckoNftDateSerializeHandler);
        private JsonTypeInfo<CoinGeckoNftDate[]> Create_CoinGeckoNftDateArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoNftDate>(options, null);
        private JsonTypeInfo<CoinGeckoNftDetails> Create_CoinGeckoNftDetails(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoNftDetails>(options, _ => CoinGeckoNftDetailsPropInit(options), CoinGeckoNftDetailsSerializeHandler);
        private JsonTypeInfo<CoinGeckoTrendingAsset[]> Create_CoinGeckoTrendingAssetArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoTrendingAsset>(options, null);
        private JsonTypeInfo<CoinGeckoTrendingCategory> Create_CoinGeckoTrendingCategory(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoTrendingCategory>(options, _ => [], null);
        /// <summary>
        /// Unlike the other array infos, this one has a handler. The handler writes each category
        /// as {} or null without consulting the element's own metadata.
        /// </summary>
        private JsonTypeInfo<CoinGeckoTrendingCategory[]> Create_CoinGeckoTrendingCategoryArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoTrendingCategory>(options, CoinGeckoTrendingCategoryArraySerializeHandler);
        private JsonTypeInfo<CoinGeckoTrendingCategoryData> Create_CoinGeckoTrendingCategoryData(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoTrendingCategoryData>(options, _ => [], null);
        private JsonTypeInfo<CoinGeckoTrendingCategoryData[]> Create_CoinGeckoTrendingCategoryDataArray(JsonSerializerOptions options) => MakeArrayInfo<CoinGeckoTrendingCategoryData>(options, null);
        private JsonTypeInfo<CoinGeckoTrendingNft> Create_CoinGeckoTrendingNft(JsonSerializerOptions options) => MakeObjectInfo<CoinGeckoTrendingNft>(options, _ => [], CoinGeckoTrendingNftSerializeHandler);
        /// <summary>
        /// Uses the built-in string converter, unless a converter on the options claims string;
        /// MakeValueInfo lets that one win.
        /// </summary>
        private JsonTypeInfo<string> Create_String(JsonSerializerOptions options) => MakeValueInfo(options, JsonMetadataServices.StringConverter);
        /// <summary>
        /// String arrays get a handler that writes each item straight to the writer instead of
        /// going through the element converter.
        /// </summary>
        private JsonTypeInfo<string[]> Create_StringArray(JsonSerializerOptions options) => MakeArrayInfo<string>(options, StringArraySerializeHandler);

        /// <summary>
        /// Resolves on first read through Options and caches the result in _CoinGeckoAssetDetails.
        /// The cast holds because the info the options return for a type is typed to that type.
        /// Options.GetTypeInfo throws, rather than returning null, when the type cannot be
        /// described.
        /// </summary>
        public JsonTypeInfo<CoinGeckoAssetDetails> CoinGeckoAssetDetails => _CoinGeckoAssetDetails ??= (JsonTypeInfo<CoinGeckoAssetDetails>)Options.GetTypeInfo(typeof(CoinGeckoAssetDetails));

        /// <summary>
        /// Cache for the CoinGeckoAssetDetails property; null until that property is first read,
        /// then reused on every later read.
        /// </summary>
        private JsonTypeInfo<CoinGeckoAssetDetails>? _CoinGeckoAssetDetails;

        /// <summary>
        /// Cache slot for the exchange type info; it starts null like the other slots.
        /// </summary>
        private JsonTypeInfo<CoinGeckoExchange>? _CoinGeckoExchange;

        /// <summary>
        /// Builds metadata for a class with a public parameterless constructor. A converter on the
        /// options for T takes over entirely; otherwise the object info combines the constructor,
        /// the property list and the optional handler. A null handler leaves all writing to the
        /// property metadata.
        /// </summary>
        private JsonTypeInfo<T> MakeObjectInfo<T>(JsonSerializerOptions options, Func<JsonSerializerContext, JsonPropertyInfo[]> propertyInit, Action<Utf8JsonWriter, T?>? serializeHandler)
            where T : new()
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<T>(options, out JsonTypeInfo<T>? jsonTypeInfo))
            {
                // The creator is a static lambda relying on the new() constraint, so each
                // deserialized object starts freshly constructed before its members are set.
                var objectInfo = new JsonObjectInfoValues<T>
                {
                    ObjectCreator = static () => new T(),
                    PropertyMetadataInitializer = propertyInit,
                    SerializeHandler = serializeHandler
                };
                // The property initializer is stored in the object info rather than run here, so
                // the property list is only built when the library asks for it.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            }

            // Set on both branches, so even a converter-backed info records this context as the
            // resolver it came from.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The custom-converter check is for T[] itself. A converter registered only for T does not
        /// replace the whole array info; it still applies to each element through the element's
        /// metadata.
        /// </summary>
        private JsonTypeInfo<T[]> MakeArrayInfo<T>(JsonSerializerOptions options, Action<Utf8JsonWriter, T[]?>? serializeHandler)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<T[]>(options, out JsonTypeInfo<T[]>? jsonTypeInfo))
            {
                // Arrays need no object creator; the library's array handling builds the array
                // from the elements it reads.
                var collectionInfo = new JsonCollectionInfoValues<T[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = serializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// For types with a known converter. An options converter for T replaces the one passed in;
        /// otherwise the passed converter is wrapped unchanged.
        /// </summary>
        private JsonTypeInfo<T> MakeValueInfo<T>(JsonSerializerOptions options, JsonConverter<T> converter)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<T>(options, out JsonTypeInfo<T>? jsonTypeInfo))
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<T>(options, converter);

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds one public property entry from typed lambdas. The JSON name is given directly, so
        /// a naming policy on the options is not applied to it; PropertyName keeps the member name,
        /// e.g. "MarketType" against "market_type".
        /// </summary>
        private static JsonPropertyInfo MakeProperty<TDeclaring, TProperty>(JsonSerializerOptions options, string propertyName, string jsonPropertyName, Func<TDeclaring, TProperty> getter, Action<TDeclaring, TProperty> setter)
        {
            // The typed getter and setter are wrapped to take object, as the metadata requires.
            // The null-forgiving operator only silences the compiler, so a JSON null still reaches
            // the setter for reference and nullable types.
            return JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<TProperty>
            {
                IsProperty = true,
                IsPublic = true,
                DeclaringType = typeof(TDeclaring),
                Getter = obj => getter((TDeclaring)obj),
                Setter = (obj, value) => setter((TDeclaring)obj, value!),
                PropertyName = propertyName,
                JsonPropertyName = jsonPropertyName
            });
        }

        /// <summary>
        /// Five string members, listed in the order used when writing through this metadata. For
        /// example, the JSON key "thumb" reads into ThumbnailImage and "large" into LargeImage.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoExchangeResultPropInit(JsonSerializerOptions options) =>
        [
            MakeProperty<CoinGeckoExchangeResult, string>(options, "Id", "id", static o => o.Id, static (o, v) => o.Id = v),
            MakeProperty<CoinGeckoExchangeResult, string>(options, "Name", "name", static o => o.Name, static (o, v) => o.Name = v),
            MakeProperty<CoinGeckoExchangeResult, string>(options, "MarketType", "market_type", static o => o.MarketType, static (o, v) => o.MarketType = v),
            MakeProperty<CoinGeckoExchangeResult, string>(options, "ThumbnailImage", "thumb", static o => o.ThumbnailImage, static (o, v) => o.ThumbnailImage = v),
            MakeProperty<CoinGeckoExchangeResult, string>(options, "LargeImage", "large", static o => o.LargeImage, static (o, v) => o.LargeImage = v)
        ];

        /// <summary>
        /// Value is a nullable decimal, so a JSON null reads as null, while a number such as 1.5
        /// reads as 1.5m.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoExchangeRatePropInit(JsonSerializerOptions options) =>
        [
            MakeProperty<CoinGeckoExchangeRate, string>(options, "Name", "name", static o => o.Name, static (o, v) => o.Name = v),
            MakeProperty<CoinGeckoExchangeRate, string>(options, "Unit", "unit", static o => o.Unit, static (o, v) => o.Unit = v),
            MakeProperty<CoinGeckoExchangeRate, decimal?>(options, "Value", "value", static o => o.Value, static (o, v) => o.Value = v),
            MakeProperty<CoinGeckoExchangeRate, string>(options, "Type", "type", static o => o.Type, static (o, v) => o.Type = v)
        ];

        /// <summary>
        /// The single Rates member is an array of CoinGeckoExchangeRate, so its items are read and
        /// written with the exchange-rate metadata resolved through the same options.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoExchangeRatesPropInit(JsonSerializerOptions options) =>
        [
            MakeProperty<CoinGeckoExchangeRates, CoinGeckoExchangeRate[]?>(options, "Rates", "rates", static o => o.Rates, static (o, v) => o.Rates = v)
        ];

        // Models whose properties no piece names hold no properties.
        private static JsonPropertyInfo[] CoinGeckoAssetHistoryPropInit(JsonSerializerOptions options) => [];
        /// <summary>
        /// These return empty lists, like the empty object infos above. Such models read as fresh
        /// instances with every JSON member skipped, and write as {} when no handler takes over.
        /// </summary>
        private static JsonPropertyInfo[] CoinGeckoCompanyHoldingPropInit(JsonSerializerOptions options) => [];
        private static JsonPropertyInfo[] CoinGeckoExchangeDetailsPropInit(JsonSerializerOptions options) => [];
        private static JsonPropertyInfo[] CoinGeckoGlobalDataPropInit(JsonSerializerOptions options) => [];
        private static JsonPropertyInfo[] CoinGeckoMarketPropInit(JsonSerializerOptions options) => [];
        private static JsonPropertyInfo[] CoinGeckoMarketDataPropInit(JsonSerializerOptions options) => [];
        private static JsonPropertyInfo[] CoinGeckoNftPropInit(JsonSerializerOptions options) => [];
        private static JsonPropertyInfo[] CoinGeckoTickerPropInit(JsonSerializerOptions options) => [];

        /// <summary>
        /// Writes the rate in the same member order as its property metadata. Example: Name
        /// "Alpha", Unit "A", Value 2.5, Type "crypto" gives
        /// {"name":"Alpha","unit":"A","value":2.5,"type":"crypto"}.
        /// </summary>
        private void CoinGeckoExchangeRateSerializeHandler(Utf8JsonWriter writer, CoinGeckoExchangeRate? value)
        {
            // A null rate becomes JSON null, so the same handler works both for a root value and
            // for an item inside an array.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Utf8JsonWriter.WriteString writes JSON null for a null string, so a missing Name or
            // Unit still yields a valid member rather than an omitted one.
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_unit, value.Unit);
            // The decimal goes through the serializer with the nullable-decimal type info rather
            // than WriteNumber. A null Value becomes null, and whatever converter the options use
            // for decimal? is applied.
            writer.WritePropertyName(PropName_value);
            JsonSerializer.Serialize(writer, value.Value, NullableDecimal);
            writer.WriteString(PropName_type, value.Type);
            writer.WriteEndObject();
        }

        /// <summary>
        /// A null array gives null. Otherwise each item is written as a JSON string and a null item
        /// as null, so ["a", null] becomes ["a",null].
        /// </summary>
        private void StringArraySerializeHandler(Utf8JsonWriter writer, string[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (var item in value)
                writer.WriteStringValue(item);
            writer.WriteEndArray();
        }

        /// <summary>
        /// Each category goes through WriteEmptyObject, so a two-item array whose second entry is
        /// null writes [{},null]; the category's own metadata is not used.
        /// </summary>
        private void CoinGeckoTrendingCategoryArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoTrendingCategory[]? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (var item in value)
                WriteEmptyObject(writer, item);
            writer.WriteEndArray();
        }

        /// <summary>
        /// Each of these handlers writes its model as null or {} through WriteEmptyObject, matching
        /// the empty property lists these models have here.
        /// </summary>
        private void CoinGeckoAssetHistorySerializeHandler(Utf8JsonWriter writer, CoinGeckoAssetHistory? value) => WriteEmptyObject(writer, value);
        private void CoinGeckoCompanyHoldingSerializeHandler(Utf8JsonWriter writer, CoinGeckoCompanyHolding? value) => WriteEmptyObject(writer, value);
        private void CoinGeckoExchangeDetailsSerializeHandler(Utf8JsonWriter writer, CoinGeckoExchangeDetails? value) => WriteEmptyObject(writer, value);
        private void CoinGeckoGlobalDefiDataSerializeHandler(Utf8JsonWriter writer, CoinGeckoGlobalDefiData? value) => WriteEmptyObject(writer, value);
        private void CoinGeckoNftSerializeHandler(Utf8JsonWriter writer, CoinGeckoNft? value) => WriteEmptyObject(writer, value);
        private void CoinGeckoNftDateSerializeHandler(Utf8JsonWriter writer, CoinGeckoNftDate? value) => WriteEmptyObject(writer, value);
        private void CoinGeckoTrendingNftSerializeHandler(Utf8JsonWriter writer, CoinGeckoTrendingNft? value) => WriteEmptyObject(writer, value);

        /// <summary>
        /// Writes a model without properties: null, or an object with no members.
        /// </summary>
        private static void WriteEmptyObject(Utf8JsonWriter writer, object? value)
        {
            // The null check comes first so that no object is opened for a missing value.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // A start immediately followed by an end produces the two-character object {}.
            writer.WriteStartObject();
            writer.WriteEndObject();
        }

        // Type infos made on first use; the properties of the pieces fill them.
        private JsonTypeInfo<bool>? _Boolean;
        /// <summary>
        /// Each slot caches the type info for one exact type. A type and its array form, such as
        /// CoinGeckoApiUsage and CoinGeckoApiUsage[], resolve to separate infos and so have
        /// separate slots.
        /// </summary>
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage>? _CoinGeckoApiUsage;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoApiUsage[]>? _CoinGeckoApiUsageArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetDetails[]>? _CoinGeckoAssetDetailsArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetExchange>? _CoinGeckoAssetExchange;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetExchange[]>? _CoinGeckoAssetExchangeArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetHistory>? _CoinGeckoAssetHistory;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoAssetResult[]>? _CoinGeckoAssetResultArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCategory>? _CoinGeckoCategory;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCategory[]>? _CoinGeckoCategoryArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCategoryResult>? _CoinGeckoCategoryResult;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCategoryResult[]>? _CoinGeckoCategoryResultArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCodeAddDel>? _CoinGeckoCodeAddDel;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCodeAddDel[]>? _CoinGeckoCodeAddDelArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData>? _CoinGeckoCommunityData;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCommunityData[]>? _CoinGeckoCommunityDataArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset>? _CoinGeckoCompanyAsset;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyAsset[]>? _CoinGeckoCompanyAssetArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoCompanyHolding>? _CoinGeckoCompanyHolding;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDerivativeTicker[]>? _CoinGeckoDerivativeTickerArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoDeveloperData>? _CoinGeckoDeveloperData;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchange[]>? _CoinGeckoExchangeArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative>? _CoinGeckoExchangeDerivative;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDerivative[]>? _CoinGeckoExchangeDerivativeArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeDetails>? _CoinGeckoExchangeDetails;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]>? _CoinGeckoExchangeResultArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData>? _CoinGeckoGlobalData;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalDefiDataWrapper[]>? _CoinGeckoGlobalDefiDataWrapperArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoImages>? _CoinGeckoImages;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoImages[]>? _CoinGeckoImagesArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoLinks>? _CoinGeckoLinks;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]>? _CoinGeckoLinksArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem>? _CoinGeckoListItem;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]>? _CoinGeckoListItemArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarket>? _CoinGeckoMarket;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarketRoi[]>? _CoinGeckoMarketRoiArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNft>? _CoinGeckoNft;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftDetails[]>? _CoinGeckoNftDetailsArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink>? _CoinGeckoNftLink;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftLink[]>? _CoinGeckoNftLinkArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult>? _CoinGeckoNftResult;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftResult[]>? _CoinGeckoNftResultArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue>? _CoinGeckoNftValue;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoNftValue[]>? _CoinGeckoNftValueArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoOhlc>? _CoinGeckoOhlc;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoProject[]>? _CoinGeckoProjectArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPublicInterestStats>? _CoinGeckoPublicInterestStats;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoPublicInterestStats[]>? _CoinGeckoPublicInterestStatsArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult>? _CoinGeckoSearchResult;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoSearchResult[]>? _CoinGeckoSearchResultArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate>? _CoinGeckoStatusUpdate;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoStatusUpdate[]>? _CoinGeckoStatusUpdateArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTicker>? _CoinGeckoTicker;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTicker[]>? _CoinGeckoTickerArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTickers>? _CoinGeckoTickers;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTickers[]>? _CoinGeckoTickersArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset>? _CoinGeckoTrendingAsset;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset[]>? _CoinGeckoTrendingAssetArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNft[]>? _CoinGeckoTrendingNftArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNftData>? _CoinGeckoTrendingNftData;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingNftData[]>? _CoinGeckoTrendingNftDataArray;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingSearch>? _CoinGeckoTrendingSearch;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingSearch[]>? _CoinGeckoTrendingSearchArray;
        /// <summary>
        /// Value types such as DateTime, decimal and double each have a slot of their own, apart
        /// from their nullable forms further down.
        /// </summary>
        private JsonTypeInfo<global::System.DateTime>? _DateTime;
        private JsonTypeInfo<decimal>? _Decimal;
        /// <summary>
        /// Dictionary types are cached per full generic shape, so Dictionary&lt;string, decimal&gt;
        /// and Dictionary&lt;string, decimal?&gt; are held apart even though both are keyed by
        /// string.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeRate>>? _DictionaryStringCoinGeckoExchangeRate;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::CoinGecko.Net.Objects.Models.CoinGeckoPlatform>>? _DictionaryStringCoinGeckoPlatform;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, decimal>>? _DictionaryStringDecimal;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.Dictionary<string, decimal?>>>? _DictionaryStringDictionaryStringNullableDecimal;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>>? _DictionaryStringIEnumerableString;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.DateTime?>>? _DictionaryStringNullableDateTime;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, decimal?>>? _DictionaryStringNullableDecimal;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>>? _DictionaryStringString;
        private JsonTypeInfo<double>? _Double;
        /// <summary>
        /// The interface-typed dictionary and sequence are cached as declared, separate from any
        /// concrete dictionary or array type with the same items.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.IDictionary<string, object>>? _IDictionaryStringObject;
        private JsonTypeInfo<global::System.Collections.Generic.IEnumerable<string>>? _IEnumerableString;
        private JsonTypeInfo<int>? _Int32;
        private JsonTypeInfo<int[]>? _Int32Array;
        private JsonTypeInfo<long>? _Int64;
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.ItemWrapper<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset>>? _ItemWrapperCoinGeckoTrendingAsset;
        /// <summary>
        /// A single trending-asset wrapper and an array of such wrappers resolve to different infos
        /// and are cached separately.
        /// </summary>
        private JsonTypeInfo<global::CoinGecko.Net.Objects.Models.ItemWrapper<global::CoinGecko.Net.Objects.Models.CoinGeckoTrendingAsset>[]>? _ItemWrapperCoinGeckoTrendingAssetArray;
        /// <summary>
        /// Nullable value types such as bool? are distinct from bool, so each gets its own cached
        /// info and converter.
        /// </summary>
        private JsonTypeInfo<bool?>? _NullableBoolean;
        private JsonTypeInfo<global::System.DateTime?>? _NullableDateTime;
        private JsonTypeInfo<decimal?>? _NullableDecimal;
        private JsonTypeInfo<double?>? _NullableDouble;
        private JsonTypeInfo<int?>? _NullableInt32;
        private JsonTypeInfo<long?>? _NullableInt64;
        private JsonTypeInfo<object>? _Object;
        private JsonTypeInfo<string>? _String;

        // JSON member names written by the serialize handlers of the pieces.
        private static readonly JsonEncodedText PropName_additions = JsonEncodedText.Encode("additions");
        /// <summary>
        /// Each name is encoded once when the type is first used. Writers then emit the pre-escaped
        /// bytes on every call instead of escaping the same string each time.
        /// </summary>
        private static readonly JsonEncodedText PropName_alexa_rank = JsonEncodedText.Encode("alexa_rank");
        private static readonly JsonEncodedText PropName_api_symbol = JsonEncodedText.Encode("api_symbol");
        private static readonly JsonEncodedText PropName_asset_platform_id = JsonEncodedText.Encode("asset_platform_id");
        private static readonly JsonEncodedText PropName_ath = JsonEncodedText.Encode("ath");
        private static readonly JsonEncodedText PropName_ath_change_percentage = JsonEncodedText.Encode("ath_change_percentage");
        private static readonly JsonEncodedText PropName_ath_date = JsonEncodedText.Encode("ath_date");
        private static readonly JsonEncodedText PropName_banner_image = JsonEncodedText.Encode("banner_image");
        private static readonly JsonEncodedText PropName_base = JsonEncodedText.Encode("base");
        private static readonly JsonEncodedText PropName_bid_ask_spread = JsonEncodedText.Encode("bid_ask_spread");
        private static readonly JsonEncodedText PropName_bing_matches = JsonEncodedText.Encode("bing_matches");
        private static readonly JsonEncodedText PropName_categories = JsonEncodedText.Encode("categories");
        private static readonly JsonEncodedText PropName_category_id = JsonEncodedText.Encode("category_id");
        private static readonly JsonEncodedText PropName_closed_issues = JsonEncodedText.Encode("closed_issues");
        private static readonly JsonEncodedText PropName_code_additions_deletions_4_weeks = JsonEncodedText.Encode("code_additions_deletions_4_weeks");
        private static readonly JsonEncodedText PropName_coin_id = JsonEncodedText.Encode("coin_id");
        private static readonly JsonEncodedText PropName_coins = JsonEncodedText.Encode("coins");
        private static readonly JsonEncodedText PropName_commit_count_4_weeks = JsonEncodedText.Encode("commit_count_4_weeks");
        private static readonly JsonEncodedText PropName_contract_address = JsonEncodedText.Encode("contract_address");
        private static readonly JsonEncodedText PropName_contract_type = JsonEncodedText.Encode("contract_type");
        private static readonly JsonEncodedText PropName_converted_last = JsonEncodedText.Encode("converted_last");
        private static readonly JsonEncodedText PropName_converted_volume = JsonEncodedText.Encode("converted_volume");
        private static readonly JsonEncodedText PropName_country = JsonEncodedText.Encode("country");
        private static readonly JsonEncodedText PropName_currency = JsonEncodedText.Encode("currency");
        private static readonly JsonEncodedText PropName_current_remaining_monthly_calls = JsonEncodedText.Encode("current_remaining_monthly_calls");
        private static readonly JsonEncodedText PropName_current_total_monthly_calls = JsonEncodedText.Encode("current_total_monthly_calls");
        private static readonly JsonEncodedText PropName_data = JsonEncodedText.Encode("data");
        private static readonly JsonEncodedText PropName_decimal_place = JsonEncodedText.Encode("decimal_place");
        private static readonly JsonEncodedText PropName_deletions = JsonEncodedText.Encode("deletions");
        private static readonly JsonEncodedText PropName_description = JsonEncodedText.Encode("description");
        private static readonly JsonEncodedText PropName_exchanges = JsonEncodedText.Encode("exchanges");
        private static readonly JsonEncodedText PropName_expired_at = JsonEncodedText.Encode("expired_at");
        private static readonly JsonEncodedText PropName_explorers = JsonEncodedText.Encode("explorers");
        private static readonly JsonEncodedText PropName_facebook_likes = JsonEncodedText.Encode("facebook_likes");
        private static readonly JsonEncodedText PropName_floor_price = JsonEncodedText.Encode("floor_price");
        private static readonly JsonEncodedText PropName_floor_price_14d_percentage_change = JsonEncodedText.Encode("floor_price_14d_percentage_change");
        private static readonly JsonEncodedText PropName_floor_price_1y_percentage_change = JsonEncodedText.Encode("floor_price_1y_percentage_change");
        private static readonly JsonEncodedText PropName_floor_price_24h_percentage_change = JsonEncodedText.Encode("floor_price_24h_percentage_change");
        private static readonly JsonEncodedText PropName_floor_price_30d_percentage_change = JsonEncodedText.Encode("floor_price_30d_percentage_change");
        private static readonly JsonEncodedText PropName_floor_price_60d_percentage_change = JsonEncodedText.Encode("floor_price_60d_percentage_change");
        private static readonly JsonEncodedText PropName_floor_price_7d_percentage_change = JsonEncodedText.Encode("floor_price_7d_percentage_change");
        private static readonly JsonEncodedText PropName_floor_price_in_usd_24h_percentage_change = JsonEncodedText.Encode("floor_price_in_usd_24h_percentage_change");
        private static readonly JsonEncodedText PropName_forks = JsonEncodedText.Encode("forks");
        private static readonly JsonEncodedText PropName_funding_rate = JsonEncodedText.Encode("funding_rate");
        private static readonly JsonEncodedText PropName_h24_average_sale_price = JsonEncodedText.Encode("h24_average_sale_price");
        private static readonly JsonEncodedText PropName_h24_percentage_change = JsonEncodedText.Encode("h24_percentage_change");
        private static readonly JsonEncodedText PropName_h24_volume = JsonEncodedText.Encode("h24_volume");
        private static readonly JsonEncodedText PropName_has_trading_incentive = JsonEncodedText.Encode("has_trading_incentive");
        private static readonly JsonEncodedText PropName_icos = JsonEncodedText.Encode("icos");
        /// <summary>
        /// Keys are the snake_case JSON names written for PascalCase model properties, e.g. "id"
        /// for Id and "market_type" for MarketType in the exchange-result metadata.
        /// </summary>
        private static readonly JsonEncodedText PropName_id = JsonEncodedText.Encode("id");
        private static readonly JsonEncodedText PropName_identifier = JsonEncodedText.Encode("identifier");
        private static readonly JsonEncodedText PropName_image = JsonEncodedText.Encode("image");
        private static readonly JsonEncodedText PropName_index = JsonEncodedText.Encode("index");
        private static readonly JsonEncodedText PropName_index_basis_percentage = JsonEncodedText.Encode("index_basis_percentage");
        private static readonly JsonEncodedText PropName_item = JsonEncodedText.Encode("item");
        private static readonly JsonEncodedText PropName_large = JsonEncodedText.Encode("large");
        private static readonly JsonEncodedText PropName_last = JsonEncodedText.Encode("last");
        private static readonly JsonEncodedText PropName_last_4_weeks_commit_activity_series = JsonEncodedText.Encode("last_4_weeks_commit_activity_series");
        private static readonly JsonEncodedText PropName_last_traded = JsonEncodedText.Encode("last_traded");
        private static readonly JsonEncodedText PropName_link = JsonEncodedText.Encode("link");
        private static readonly JsonEncodedText PropName_links = JsonEncodedText.Encode("links");
        private static readonly JsonEncodedText PropName_logo = JsonEncodedText.Encode("logo");
        private static readonly JsonEncodedText PropName_market_cap = JsonEncodedText.Encode("market_cap");
        private static readonly JsonEncodedText PropName_market_cap_24h_percentage_change = JsonEncodedText.Encode("market_cap_24h_percentage_change");
        private static readonly JsonEncodedText PropName_market_cap_rank = JsonEncodedText.Encode("market_cap_rank");
        private static readonly JsonEncodedText PropName_market_type = JsonEncodedText.Encode("market_type");
        private static readonly JsonEncodedText PropName_monthly_call_credit = JsonEncodedText.Encode("monthly_call_credit");
        /// <summary>
        /// "name", "unit", "value" and "type" are the four keys
        /// CoinGeckoExchangeRateSerializeHandler writes, in that order.
        /// </summary>
        private static readonly JsonEncodedText PropName_name = JsonEncodedText.Encode("name");
        private static readonly JsonEncodedText PropName_native_currency = JsonEncodedText.Encode("native_currency");
        private static readonly JsonEncodedText PropName_native_currency_symbol = JsonEncodedText.Encode("native_currency_symbol");
        private static readonly JsonEncodedText PropName_nfts = JsonEncodedText.Encode("nfts");
        private static readonly JsonEncodedText PropName_number_of_futures_pairs = JsonEncodedText.Encode("number_of_futures_pairs");
        private static readonly JsonEncodedText PropName_number_of_perpetual_pairs = JsonEncodedText.Encode("number_of_perpetual_pairs");
        private static readonly JsonEncodedText PropName_number_of_unique_addresses = JsonEncodedText.Encode("number_of_unique_addresses");
        private static readonly JsonEncodedText PropName_number_of_unique_addresses_24h_percentage_change = JsonEncodedText.Encode("number_of_unique_addresses_24h_percentage_change");
        private static readonly JsonEncodedText PropName_one_day_average_sale_price = JsonEncodedText.Encode("one_day_average_sale_price");
        private static readonly JsonEncodedText PropName_one_day_average_sale_price_24h_percentage_change = JsonEncodedText.Encode("one_day_average_sale_price_24h_percentage_change");
        private static readonly JsonEncodedText PropName_one_day_sales = JsonEncodedText.Encode("one_day_sales");
        private static readonly JsonEncodedText PropName_one_day_sales_24h_percentage_change = JsonEncodedText.Encode("one_day_sales_24h_percentage_change");
        private static readonly JsonEncodedText PropName_open_interest_btc = JsonEncodedText.Encode("open_interest_btc");
        private static readonly JsonEncodedText PropName_open_interest_usd = JsonEncodedText.Encode("open_interest_usd");
        private static readonly JsonEncodedText PropName_percentage = JsonEncodedText.Encode("percentage");
        private static readonly JsonEncodedText PropName_percentage_of_total_supply = JsonEncodedText.Encode("percentage_of_total_supply");
        private static readonly JsonEncodedText PropName_plan = JsonEncodedText.Encode("plan");
        private static readonly JsonEncodedText PropName_price_btc = JsonEncodedText.Encode("price_btc");
        private static readonly JsonEncodedText PropName_pull_request_contributors = JsonEncodedText.Encode("pull_request_contributors");
        private static readonly JsonEncodedText PropName_pull_requests_merged = JsonEncodedText.Encode("pull_requests_merged");
        private static readonly JsonEncodedText PropName_rate_limit_request_per_minute = JsonEncodedText.Encode("rate_limit_request_per_minute");
        private static readonly JsonEncodedText PropName_reddit_accounts_active_48h = JsonEncodedText.Encode("reddit_accounts_active_48h");
        private static readonly JsonEncodedText PropName_reddit_average_comments_48h = JsonEncodedText.Encode("reddit_average_comments_48h");
        private static readonly JsonEncodedText PropName_reddit_average_posts_48h = JsonEncodedText.Encode("reddit_average_posts_48h");
        private static readonly JsonEncodedText PropName_reddit_subscribers = JsonEncodedText.Encode("reddit_subscribers");
        private static readonly JsonEncodedText PropName_score = JsonEncodedText.Encode("score");
        private static readonly JsonEncodedText PropName_slug = JsonEncodedText.Encode("slug");
        private static readonly JsonEncodedText PropName_small = JsonEncodedText.Encode("small");
        private static readonly JsonEncodedText PropName_small_2x = JsonEncodedText.Encode("small_2x");
        private static readonly JsonEncodedText PropName_sparkline = JsonEncodedText.Encode("sparkline");
        private static readonly JsonEncodedText PropName_stars = JsonEncodedText.Encode("stars");
        private static readonly JsonEncodedText PropName_subscribers = JsonEncodedText.Encode("subscribers");
        private static readonly JsonEncodedText PropName_symbol = JsonEncodedText.Encode("symbol");
        private static readonly JsonEncodedText PropName_target = JsonEncodedText.Encode("target");
        private static readonly JsonEncodedText PropName_target_coin_id = JsonEncodedText.Encode("target_coin_id");
        private static readonly JsonEncodedText PropName_telegram_channel_user_count = JsonEncodedText.Encode("telegram_channel_user_count");
        /// <summary>
        /// "thumb" and "large" match the JSON names given to ThumbnailImage and LargeImage in
        /// CoinGeckoExchangeResultPropInit, so both write paths use the same keys.
        /// </summary>
        private static readonly JsonEncodedText PropName_thumb = JsonEncodedText.Encode("thumb");
        private static readonly JsonEncodedText PropName_tickers = JsonEncodedText.Encode("tickers");
        private static readonly JsonEncodedText PropName_times = JsonEncodedText.Encode("times");
        private static readonly JsonEncodedText PropName_total_current_value_usd = JsonEncodedText.Encode("total_current_value_usd");
        private static readonly JsonEncodedText PropName_total_entry_value_usd = JsonEncodedText.Encode("total_entry_value_usd");
        private static readonly JsonEncodedText PropName_total_holdings = JsonEncodedText.Encode("total_holdings");
        private static readonly JsonEncodedText PropName_total_issues = JsonEncodedText.Encode("total_issues");
        private static readonly JsonEncodedText PropName_total_supply = JsonEncodedText.Encode("total_supply");
        private static readonly JsonEncodedText PropName_trade_url = JsonEncodedText.Encode("trade_url");
        private static readonly JsonEncodedText PropName_trade_volume_24h_btc = JsonEncodedText.Encode("trade_volume_24h_btc");
        private static readonly JsonEncodedText PropName_trade_volume_24h_btc_normalized = JsonEncodedText.Encode("trade_volume_24h_btc_normalized");
        private static readonly JsonEncodedText PropName_trust_score = JsonEncodedText.Encode("trust_score");
        private static readonly JsonEncodedText PropName_trust_score_rank = JsonEncodedText.Encode("trust_score_rank");
        private static readonly JsonEncodedText PropName_type = JsonEncodedText.Encode("type");
        private static readonly JsonEncodedText PropName_unit = JsonEncodedText.Encode("unit");
        /// <summary>
        /// Written just before the serializer is called for the rate's nullable decimal. The
        /// serializer writes only the value, so the member name must be written here first.
        /// </summary>
        private static readonly JsonEncodedText PropName_value = JsonEncodedText.Encode("value");
        private static readonly JsonEncodedText PropName_url = JsonEncodedText.Encode("url");
        private static readonly JsonEncodedText PropName_usd = JsonEncodedText.Encode("usd");
        private static readonly JsonEncodedText PropName_user_favorites_count = JsonEncodedText.Encode("user_favorites_count");
        private static readonly JsonEncodedText PropName_volume_24h = JsonEncodedText.Encode("volume_24h");
        private static readonly JsonEncodedText PropName_volume_24h_percentage_change = JsonEncodedText.Encode("volume_24h_percentage_change");
        private static readonly JsonEncodedText PropName_volume_in_usd_24h_percentage_change = JsonEncodedText.Encode("volume_in_usd_24h_percentage_change");
        private static readonly JsonEncodedText PropName_year_established = JsonEncodedText.Encode("year_established");
    }
}
