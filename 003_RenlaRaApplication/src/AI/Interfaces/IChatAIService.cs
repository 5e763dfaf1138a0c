using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Response from an AI chat request.
/// </summary>
public record ChatAIResponse
{
    /// <summary>
    /// Gets whether the request was successful.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Gets the response content.
    /// </summary>
    public string Content { get; init; } = string.Empty;

    /// <summary>
    /// Gets the error message if not successful.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Gets the token count for the response (if available).
    /// </summary>
    public int? TokenCount { get; init; }

    /// <summary>
    /// Creates a successful response.
    /// </summary>
    public static ChatAIResponse Successful(string content, int? tokenCount = null) => new()
    {
        Success = true,
        Content = content,
        TokenCount = tokenCount
    };

    /// <summary>
    /// Creates a failed response.
    /// </summary>
    public static ChatAIResponse Failed(string errorMessage) => new()
    {
        Success = false,
        ErrorMessage = errorMessage,
        Content = errorMessage
    };
}

/// <summary>
/// Status of a chat AI provider.
/// </summary>
public record ChatAIProviderStatus
{
    /// <summary>
    /// Gets the AI provider.
    /// </summary>
    public AIProvider Provider { get; init; }

    /// <summary>
    /// Gets the display name.
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the description.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Gets whether an API key is required.
    /// </summary>
    public bool RequiresApiKey { get; init; }

    /// <summary>
    /// Gets whether the service is available.
    /// </summary>
    public bool IsAvailable { get; init; }

    /// <summary>
    /// Gets a message explaining why the service is unavailable (if applicable).
    /// </summary>
    public string? UnavailableReason { get; init; }
}
