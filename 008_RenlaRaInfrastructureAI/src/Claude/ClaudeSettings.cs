namespace RenlaRa.Infrastructure.AI.Claude;

/// <summary>
/// Settings bound from the "Claude" configuration section. The key and model set in the app's AI
/// settings (IChatAISettingsProvider) take precedence over ApiKey and Model here.
/// </summary>
public class ClaudeSettings
{
    public const string SectionName = "Claude";

    public bool Enabled { get; set; } = true;

    public string ApiKey { get; set; } = string.Empty;

    public string Model { get; set; } = "claude-haiku-4-5-20251001";

    /// <summary>Host of the Messages API; requests go to {BaseUrl}/v1/messages.</summary>
    public string BaseUrl { get; set; } = "https://api.anthropic.com";

    public string ApiVersion { get; set; } = "2023-06-01";

    public int MaxTokens { get; set; } = 4096;

    public int TimeoutSeconds { get; set; } = 120;
}
