using CoinGecko.Net.Objects.Models;
using System;
using System.Buffers;
using System.Buffers.Text;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using JsonConverter = System.Text.Json.Serialization.JsonConverter;

namespace CoinGecko.Net.Converters;

internal partial class CoinGeckoSourceGenerationContext : JsonSerializerContext
{
    private JsonTypeInfo<CoinGeckoImages[]> Create_CoinGeckoImagesArray(JsonSerializerOptions options)
    {
        // A converter registered on the options at runtime takes precedence; when one is found its
        // type info is used as is and the generated metadata below is skipped.
        if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoImages[]>(options, out JsonTypeInfo<CoinGeckoImages[]> jsonTypeInfo))
        {
            var objectInfo = new JsonCollectionInfoValues<CoinGeckoImages[]>
            {
                ObjectCreator = null,
                SerializeHandler = CoinGeckoImagesArraySerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateArrayInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both paths, including a runtime converter's type info, so the metadata records
        // this context as its source.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Null writes a JSON null rather than an empty array, so null and empty stay distinct in the
    /// output.
    /// </summary>
    private void CoinGeckoImagesArraySerializeHandler(Utf8JsonWriter writer, CoinGeckoImages[]? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (int i = 0; i < value.Length; i++)
        {
            // Each element goes through the per-item handler directly instead of through the
            // serializer, so no type info lookup happens per element.
            CoinGeckoImagesSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }

    /// <summary>
    /// The JsonTypeInfo for <see cref="CoinGeckoLinks"/>.
    /// </summary>
    public JsonTypeInfo<CoinGeckoLinks> CoinGeckoLinks => _CoinGeckoLinks ??= (JsonTypeInfo<CoinGeckoLinks>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks));
    private JsonTypeInfo<CoinGeckoLinks> Create_CoinGeckoLinks(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<CoinGeckoLinks>(options, out JsonTypeInfo<CoinGeckoLinks>? jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<CoinGeckoLinks>
            {
                ObjectCreator = () => new global::CoinGecko.Net.Objects.Models.CoinGeckoLinks(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => CoinGeckoLinksPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, global::System.Type.EmptyTypes),
                SerializeHandler = null
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<CoinGeckoLinks>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
