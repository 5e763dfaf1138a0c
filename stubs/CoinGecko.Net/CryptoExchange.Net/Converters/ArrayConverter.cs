// A stand-in for CryptoExchange.Net's ArrayConverter, written from its caller: the generated JSON
// context of CoinGecko.Net reads and writes CoinGeckoOhlc through it as a JSON array, not an object.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CryptoExchange.Net.Converters.SystemTextJson;

/// <summary>
/// Maps a JSON array onto <typeparamref name="T"/> by position: element n fills the n-th public
/// settable property in declaration order. Elements past the last property are skipped.
/// </summary>
public class ArrayConverter<T> : JsonConverter<T> where T : new()
{
    private static readonly PropertyInfo[] Properties = typeof(T)
        .GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
        .OrderBy(p => p.MetadataToken)
        .ToArray();

    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
            return default;

        if (reader.TokenType != JsonTokenType.StartArray)
            throw new JsonException($"Expected a JSON array for {typeof(T).Name}, found {reader.TokenType}.");

        var result = new T();
        var index = 0;
        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
        {
            if (index < Properties.Length)
                Properties[index].SetValue(result, JsonSerializer.Deserialize(ref reader, Properties[index].PropertyType, options));
            else
                reader.Skip();
            index++;
        }

        return result;
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        foreach (var property in Properties)
            JsonSerializer.Serialize(writer, property.GetValue(value), property.PropertyType, options);
        writer.WriteEndArray();
    }
}
