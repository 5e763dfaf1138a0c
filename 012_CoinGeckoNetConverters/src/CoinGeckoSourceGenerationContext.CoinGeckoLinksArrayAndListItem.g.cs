#pragma warning disable CS8618
#pragma warning disable CS0618

namespace CoinGecko.Net.Converters;

internal partial class CoinGeckoSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext
    , global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Built on first access and cached. The lookup goes through Options, so any resolver chain set
    /// on those options is honoured, not only this context.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]> CoinGeckoLinksArray => _CoinGeckoLinksArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]));
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]> Create_CoinGeckoLinksArray(global::System.Text.Json.JsonSerializerOptions options)
    {
        // If the options hold a custom converter for this type at runtime, that converter's
        // metadata is used and the precompiled description below is skipped.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]> jsonTypeInfo))
        {
            var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[]>
            {
                // Arrays are sized from the element count when read, so no parameterless creator
                // is given.
                ObjectCreator = null,
                SerializeHandler = CoinGeckoLinksArraySerializeHandler,
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
            // Null means the number handling of the options applies.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both paths, including the runtime converter path, so the metadata reports this
        // context as its source.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private void CoinGeckoLinksArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoLinks[] value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();

        for (int i = 0; i < value.Length; i++)
        {
            // Each element goes through the serializer with the CoinGeckoLinks metadata, so
            // whatever converter or handler that metadata carries is used. A null element is
            // written as JSON null.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value[i], CoinGeckoLinks);
        }

        writer.WriteEndArray();
    }

    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem> CoinGeckoListItem => _CoinGeckoListItem ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem));
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem> Create_CoinGeckoListItem(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem> jsonTypeInfo))
        {
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem>
            {
                // Deserialization needs this parameterless constructor; the properties are then
                // filled through their setters.
                ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoListItem(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => CoinGeckoListItemPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = CoinGeckoListItemSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CoinGeckoListItemPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // The size must equal the number of properties added below. The entries are filled by
        // index 0 and 1.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem),
            Converter = null,
            Getter = static (global::System.Object obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoListItem)obj).Id,
            Setter = static (global::System.Object obj, string value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoListItem)obj).Id = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Id",
            JsonPropertyName = "id",
            AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem).GetProperty("Id", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        // Declared non-nullable. When the options enable nullable annotation checks, reading or
        // writing a null Id fails. Otherwise null passes through.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem),
            Converter = null,
            Getter = static (global::System.Object obj) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoListItem)obj).Name,
            Setter = static (global::System.Object obj, string value) => ((global::CoinGecko.Net.Objects.Models.CoinGeckoListItem)obj).Name = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Name",
            JsonPropertyName = "name",
            AttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };

        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        return properties;
    }

    /// <summary>
    /// Fast path that writes the object without the property metadata. Keys and members are fixed
    /// here, so a change to the property metadata alone does not change this output.
    /// </summary>
    private void CoinGeckoListItemSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoListItem value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // PropName_id and PropName_name must stay equal to "id" and "name". A null string is
        // written as a JSON null value.
        writer.WriteString(PropName_id, value.Id);
        writer.WriteString(PropName_name, value.Name);
        writer.WriteEndObject();
    }
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]> CoinGeckoListItemArray => _CoinGeckoListItemArray ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]));
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]> Create_CoinGeckoListItemArray(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]> jsonTypeInfo))
        {
            var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[]>
            {
                ObjectCreator = null,
                SerializeHandler = CoinGeckoListItemArraySerializeHandler,
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo(options, collectionInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private void CoinGeckoListItemArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::CoinGecko.Net.Objects.Models.CoinGeckoListItem[] value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();

        for (int i = 0; i < value.Length; i++)
        {
            // Calls the item handler directly, so each item uses the same fast path. A null item
            // becomes null, and the array keeps its length: [a, null] is written as [{...}, null].
            CoinGeckoListItemSerializeHandler(writer, value[i]);
        }

        writer.WriteEndArray();
    }

    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarket> CoinGeckoMarket => _CoinGeckoMarket ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarket>)Options.GetTypeInfo(typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarket));
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarket> Create_CoinGeckoMarket(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::CoinGecko.Net.Objects.Models.CoinGeckoMarket>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::CoinGecko.Net.Objects.Models.CoinGeckoMarket> jsonTypeInfo))
        {
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::CoinGecko.Net.Objects.Models.CoinGeckoMarket>
            {
                ObjectCreator = static () => new global::CoinGecko.Net.Objects.Models.CoinGeckoMarket(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => CoinGeckoMarketPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::CoinGecko.Net.Objects.Models.CoinGeckoMarket).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = null
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
#pragma warning restore CS8618
#pragma warning restore CS0618
