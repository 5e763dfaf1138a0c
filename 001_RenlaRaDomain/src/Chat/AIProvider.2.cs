namespace RenlaRa.Domain.Chat;

/// <summary>
/// Enum representing different AI providers that can be used in chat sessions.
/// </summary>
public enum AIProvider
{
    /// <summary>
    /// Local Llama model (offline).
    /// </summary>
    LocalLlama = 0,
    
    /// <summary>
    /// Google Gemini AI.
    /// </summary>
    Gemini = 1,
    
    /// <summary>
    /// OpenAI GPT.
    /// </summary>
    OpenAI = 2,
    
    /// <summary>
    /// Anthropic Claude.
    /// </summary>
    Claude = 3
}
