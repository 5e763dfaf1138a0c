namespace RenlaRa.Infrastructure.AI.Gemini;

/// <summary>
/// Settings bound from the "Gemini" configuration section. The key and model set in the app's AI
/// settings (IChatAISettingsProvider) take precedence over ApiKey and Model here.
/// </summary>
public class GeminiSettings
{
    public const string SectionName = "Gemini";

    public bool Enabled { get; set; } = true;

    public string ApiKey { get; set; } = string.Empty;

    public string Model { get; set; } = "gemini-2.5-flash";

    /// <summary>API root; requests go to {BaseUrl}/models/{model}:generateContent.</summary>
    public string BaseUrl { get; set; } = "https://generativelanguage.googleapis.com/v1beta";

    public int MaxOutputTokens { get; set; } = 8192;

    /// <summary>Sent only to model generations that accept it (see GeminiModelCapabilities).</summary>
    public double Temperature { get; set; } = 0.1;

    public int TimeoutSeconds { get; set; } = 180;
}
