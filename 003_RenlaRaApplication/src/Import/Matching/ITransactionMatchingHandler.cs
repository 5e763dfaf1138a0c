namespace RenlaRa.Application.Import.Matching;

/// <summary>
/// Interface for transaction matching handlers in the chain.
/// </summary>
public interface ITransactionMatchingHandler
{
    /// <summary>
    /// Name of this handler for logging/debugging.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Priority for execution order (lower = earlier).
    /// </summary>
    int Priority { get; }

    /// <summary>
    /// Attempts to find a match for the candidate.
    /// </summary>
    /// <param name="candidate">Incoming transaction to match.</param>
    /// <param name="existingTransactions">Existing transactions to check against.</param>
    /// <param name="options">Matching options and thresholds.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<TransactionMatchResult> TryMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions options,
        CancellationToken ct = default);
}
