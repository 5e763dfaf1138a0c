using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Main interface for the AI categorization service.
/// Orchestrates multiple providers with consensus-based selection.
/// </summary>
public interface IAICategorizationService
{
    /// <summary>
    /// Gets a categorization suggestion for the given transaction context.
    /// </summary>
    Task<CategorizationSuggestionDto> GetSuggestionAsync(
        CategorizationContextDto context,
        CancellationToken ct = default);

    /// <summary>
    /// Gets categorization suggestions for multiple transactions.
    /// </summary>
    Task<IReadOnlyList<CategorizationSuggestionDto>> GetBatchSuggestionsAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default);

    /// <summary>
    /// Gets categorization suggestions for multiple transactions with full progress reporting.
    /// </summary>
    /// <param name="contexts">Transaction contexts to categorize.</param>
    /// <param name="useFastProvidersOnly">If true, only use rule-based and local ML providers.</param>
    /// <param name="progress">Progress reporter (completed, total, payee, provider).</param>
    /// <param name="useCloudFallback">If true and fast providers fail, fall back to cloud.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<IReadOnlyList<CategorizationSuggestionDto>> GetBatchSuggestionsAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        bool useFastProvidersOnly,
        IProgress<(int completed, int total, string payee, string provider)>? progress,
        bool useCloudFallback = true,
        CancellationToken ct = default);

    /// <summary>
    /// Learns from a user correction to improve future categorizations.
    /// </summary>
    Task LearnFromCorrectionAsync(
        Guid transactionId,
        Guid categoryId,
        BusinessType businessType,
        CancellationToken ct = default);

    /// <summary>
    /// Gets the current status of all AI providers.
    /// </summary>
    Task<AIServiceStatusDto> GetStatusAsync(CancellationToken ct = default);

    /// <summary>
    /// Extracts friendly brand/merchant names from raw transaction descriptions using cloud AI.
    /// Processes uncached descriptions in chunks of 15.
    /// </summary>
    /// <param name="rawDescriptions">Raw bank transaction descriptions to extract brands from.</param>
    /// <param name="progress">Optional progress reporter (completed chunks, total chunks, current description).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Dictionary mapping each raw description to its extracted friendly name.</returns>
    Task<Dictionary<string, string>> ExtractFriendlyNamesAsync(
        IReadOnlyList<string> rawDescriptions,
        IProgress<(int completed, int total, string description)>? progress = null,
        CancellationToken ct = default);
}
