namespace CoinGecko.Net.Converters;

/// <summary>
/// Source Generated JSON Serialization class for CoinGecko.Net.
/// </summary>
internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    private void CoinGeckoExchangeResultSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        writer.WriteString(PropName_id, value.Id);
        writer.WriteString(PropName_name, value.Name);
        writer.WriteString(PropName_market_type, value.MarketType);
        writer.WriteString(PropName_thumb, value.ThumbnailImage);
        writer.WriteString(PropName_large, value.LargeImage);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]> CoinGeckoExchangeResultArray => _CoinGeckoExchangeResultArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]))!;

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]> Create_CoinGeckoExchangeResultArray(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]>
            {
                ObjectCreator = null,
                SerializeHandler = CoinGeckoExchangeResultArraySerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private void CoinGeckoExchangeResultArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoExchangeResult[]? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartArray();
        for (int i = 0; i < value.Length; i++)
        {
            CoinGeckoExchangeResultSerializeHandler(writer, value[i]);
        }
        writer.WriteEndArray();
    }
    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData> CoinGeckoGlobalData => _CoinGeckoGlobalData ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData))!;

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData> Create_CoinGeckoGlobalData(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData>
            {
                ObjectCreator = () => new global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => CoinGeckoGlobalDataPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = null
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoGlobalData>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
