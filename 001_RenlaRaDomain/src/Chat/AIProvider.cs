namespace RenlaRa.Domain.Chat;

/// <summary>
/// Represents an AI provider for chat conversations.
/// </summary>
public enum AIProvider
{
    /// <summary>
    /// Local Llama model running on GPU.
    /// </summary>
    LocalLlama = 0,

    /// <summary>
    /// Google Gemini AI model.
    /// </summary>
    Gemini = 1,

    /// <summary>
    /// OpenAI ChatGPT model.
    /// </summary>
    OpenAI = 2,

    /// <summary>
    /// Anthropic Claude model.
    /// </summary>
    Claude = 3
}

/// <summary>
/// Extension methods for AIProvider enum.
/// </summary>
public static class AIProviderExtensions
{
    /// <summary>
    /// Gets the display name for the AI provider.
    /// </summary>
    public static string GetDisplayName(this AIProvider provider) => provider switch
    {
        AIProvider.LocalLlama => "Local Llama (Offline)",
        AIProvider.Gemini => "Google Gemini",
        AIProvider.OpenAI => "OpenAI ChatGPT",
        AIProvider.Claude => "Anthropic Claude",
        _ => provider.ToString()
    };

    /// <summary>
    /// Gets the description for the AI provider.
    /// </summary>
    public static string GetDescription(this AIProvider provider) => provider switch
    {
        AIProvider.LocalLlama => "Runs locally on your machine. No internet required.",
        AIProvider.Gemini => "Google's AI model. Requires API key.",
        AIProvider.OpenAI => "OpenAI's ChatGPT. Requires API key.",
        AIProvider.Claude => "Anthropic's Claude. Requires API key.",
        _ => string.Empty
    };

    /// <summary>
    /// Gets whether this provider requires an API key.
    /// </summary>
    public static bool RequiresApiKey(this AIProvider provider) => provider switch
    {
        AIProvider.LocalLlama => false,
        AIProvider.Gemini => true,
        AIProvider.OpenAI => true,
        AIProvider.Claude => true,
        _ => true
    };
}
