namespace RenlaRa.Application.Import.Matching;

/// <summary>
/// Orchestrates transaction matching through a chain of handlers.
/// </summary>
public interface ITransactionMatchingPipeline
{
    /// <summary>
    /// Finds the best match for a candidate using the configured handler chain.
    /// </summary>
    /// <param name="candidate">The incoming transaction to match.</param>
    /// <param name="existingTransactions">Existing transactions to check against.</param>
    /// <param name="options">Matching options and thresholds.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<TransactionMatchResult> FindMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions? options = null,
        CancellationToken ct = default);

    /// <summary>
    /// Finds matches for multiple candidates in parallel.
    /// </summary>
    /// <param name="candidates">Incoming transactions to match.</param>
    /// <param name="existingTransactions">Existing transactions to check against.</param>
    /// <param name="options">Matching options and thresholds.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Dictionary keyed by candidate ID.</returns>
    Task<IReadOnlyDictionary<string, TransactionMatchResult>> FindMatchesAsync(
        IReadOnlyList<MatchCandidate> candidates,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions? options = null,
        CancellationToken ct = default);
}
