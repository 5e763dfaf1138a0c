namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Provides AI API keys and settings from global (application-level) settings.
/// Does NOT depend on EF Core or user session — reads from appsettings/AIConfiguration.
/// Used by Application-layer agents that need AI access without user context.
/// </summary>
public interface IGlobalAIKeyProvider
{
    /// <summary>
    /// Gets the configured Claude API key, or null if not configured.
    /// </summary>
    string? ClaudeApiKey { get; }

    /// <summary>
    /// Gets whether Claude cloud AI is enabled.
    /// </summary>
    bool ClaudeEnabled { get; }

    /// <summary>
    /// Gets the configured Claude model ID (empty string if not set).
    /// </summary>
    string ClaudeModel { get; }

    /// <summary>
    /// Gets the configured Gemini API key, or null if not configured.
    /// </summary>
    string? GeminiApiKey { get; }

    /// <summary>
    /// Gets whether Gemini cloud AI is enabled.
    /// </summary>
    bool GeminiEnabled { get; }

    /// <summary>
    /// Gets the configured Gemini model ID (empty string if not set).
    /// </summary>
    string GeminiModel { get; }

    /// <summary>
    /// Gets the configured OpenAI API key, or null if not configured.
    /// </summary>
    string? OpenAIApiKey { get; }

    /// <summary>
    /// Gets whether OpenAI cloud AI is enabled.
    /// </summary>
    bool OpenAIEnabled { get; }

    /// <summary>
    /// Gets the configured OpenAI model ID (empty string if not set).
    /// </summary>
    string OpenAIModel { get; }

    /// <summary>
    /// Returns true if any cloud AI provider is enabled with a valid key.
    /// </summary>
    bool HasAnyCloudProvider { get; }
}
