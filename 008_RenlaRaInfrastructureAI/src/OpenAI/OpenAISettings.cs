namespace RenlaRa.Infrastructure.AI.OpenAI;

/// <summary>
/// Settings bound from the "OpenAI" configuration section. The key and model set in the app's AI
/// settings (IChatAISettingsProvider) take precedence over ApiKey and Model here.
/// </summary>
public class OpenAISettings
{
    public const string SectionName = "OpenAI";

    public bool Enabled { get; set; } = true;

    public string ApiKey { get; set; } = string.Empty;

    public string Model { get; set; } = "gpt-4o-mini";

    /// <summary>API root; requests go to {BaseUrl}/chat/completions.</summary>
    public string BaseUrl { get; set; } = "https://api.openai.com/v1";

    public int MaxTokens { get; set; } = 4096;

    public double Temperature { get; set; } = 0.1;

    public int TimeoutSeconds { get; set; } = 120;
}
