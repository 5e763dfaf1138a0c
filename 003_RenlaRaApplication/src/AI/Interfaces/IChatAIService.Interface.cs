using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Interface for chat AI provider services.
/// Implementations handle communication with specific AI providers (LocalLlama, Claude, etc.)
/// </summary>
public interface IChatAIService
{
    /// <summary>
    /// Generates an AI response given a system prompt and conversation history.
    /// </summary>
    /// <param name="provider">The AI provider to use</param>
    /// <param name="systemPrompt">The system prompt defining the AI's role and context</param>
    /// <param name="conversationHistory">Formatted conversation history</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The AI response with suggested categories</returns>
    Task<ChatAIResponse> GenerateResponseAsync(
        AIProvider provider,
        string systemPrompt,
        string conversationHistory,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a specific provider is currently available.
    /// </summary>
    /// <param name="provider">The provider to check</param>
    /// <returns>True if the provider is available and configured</returns>
    bool IsProviderAvailable(AIProvider provider);

    /// <summary>
    /// Gets the status of all AI providers.
    /// </summary>
    /// <returns>List of provider statuses</returns>
    IReadOnlyList<ChatAIProviderStatus> GetProviderStatuses();
}
