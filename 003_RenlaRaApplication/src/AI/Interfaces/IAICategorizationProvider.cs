using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Interface for AI categorization providers.
/// Implementations include rule-based, local ML, local LLM, and cloud LLM providers.
/// </summary>
public interface IAICategorizationProvider
{
    /// <summary>
    /// Unique name identifying this provider.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Priority tier of this provider (1=fastest, 4=most capable).
    /// </summary>
    int Tier { get; }

    /// <summary>
    /// Whether this provider is enabled in settings.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Checks if this provider is currently available (e.g., service running, model loaded).
    /// </summary>
    Task<bool> IsAvailableAsync(CancellationToken ct = default);

    /// <summary>
    /// Categorizes a single transaction using this provider.
    /// </summary>
    Task<CategorizationSuggestionDto> CategorizeAsync(
        CategorizationContextDto context,
        CancellationToken ct = default);

    /// <summary>
    /// Categorizes multiple transactions in a batch.
    /// Providers that support native batch processing (like Ollama) will use it.
    /// </summary>
    Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int completed, int total, int retriesUsed)>? progress = null);

    /// <summary>
    /// Whether this provider supports native batch processing.
    /// </summary>
    bool SupportsBatchProcessing { get; }
}
