using System.Text.Json;

namespace RenlaRa.Infrastructure.AI.Services;

/// <summary>
/// Small readers shared by the cloud AI clients for the parts of their replies they have in common.
/// </summary>
internal static class CloudAIResponse
{
    /// <summary>The error message inside a provider's error body, or the body itself.</summary>
    public static string ErrorMessage(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty("error", out var error))
            {
                if (error.ValueKind == JsonValueKind.Object && error.TryGetProperty("message", out var message))
                    return message.GetString() ?? json;
                if (error.ValueKind == JsonValueKind.String)
                    return error.GetString() ?? json;
            }
        }
        catch (JsonException)
        {
        }
        return json.Length > 500 ? json[..500] : json;
    }

    public static int Int(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number
            ? value.GetInt32()
            : 0;
}
