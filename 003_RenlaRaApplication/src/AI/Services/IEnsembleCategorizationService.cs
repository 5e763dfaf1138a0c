using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Interface for deterministic enhanced column categorization using the ensemble pipeline.
/// All provider tiers run, results are cached, preferences decide, consensus table is built.
/// Saves direct to tags with no validation pass.
/// </summary>
public interface IEnsembleCategorizationService
{
    /// <summary>
    /// Run ensemble categorization on a list of transactions.
    /// </summary>
    /// <param name="transactions">Transactions to categorize (already saved to DB).</param>
    /// <param name="options">Ensemble processing options.</param>
    /// <param name="progress">Progress reporter.</param>
    /// <param name="activityLog">Activity log reporter.</param>
    /// <param name="categoryLookup">Category ID to path lookup dictionary.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Ensemble result with consensus entries and statistics.</returns>
    Task<EnsembleResult> RunEnsembleAsync(
        IReadOnlyList<Transaction> transactions,
        EnsembleOptions options,
        IProgress<EnsembleProgress>? progress = null,
        IProgress<EnsembleActivityItem>? activityLog = null,
        IReadOnlyDictionary<Guid, string>? categoryLookup = null,
        CancellationToken ct = default);
}
