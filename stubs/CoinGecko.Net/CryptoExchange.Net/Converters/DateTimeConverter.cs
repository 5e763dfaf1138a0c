// A stand-in for CryptoExchange.Net's DateTimeConverter, written from its caller: the generated JSON
// context of CoinGecko.Net reads CoinGeckoStatusUpdate.CreatedAt through it.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CryptoExchange.Net.Converters.SystemTextJson;

/// <summary>
/// Reads a UTC time sent as a date string or as a Unix time (seconds, or milliseconds when the
/// number is too large for seconds). Null and empty strings read as <see cref="DateTime"/> default.
/// Writes the round-trip ISO 8601 form.
/// </summary>
public class DateTimeConverter : JsonConverter<DateTime>
{
    // Unix seconds reach this value only in the year 5138, so larger numbers are milliseconds.
    private const long MaxUnixSeconds = 100_000_000_000L;

    public override bool HandleNull => true;

    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return default;
            case JsonTokenType.Number:
                return FromUnix(reader.GetDouble());
            case JsonTokenType.String:
                var text = reader.GetString();
                if (string.IsNullOrWhiteSpace(text))
                    return default;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    return FromUnix(number);
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            default:
                throw new JsonException($"Expected a date string or a number, found {reader.TokenType}.");
        }
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString("O", CultureInfo.InvariantCulture));
    }

    private static DateTime FromUnix(double value)
    {
        var milliseconds = Math.Abs(value) < MaxUnixSeconds ? value * 1000 : value;
        return DateTime.UnixEpoch.AddMilliseconds(milliseconds);
    }
}
