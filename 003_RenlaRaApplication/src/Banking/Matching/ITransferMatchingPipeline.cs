using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Matching;

/// <summary>
/// Orchestrates the execution of transfer matching handlers in a chain-of-responsibility pattern.
/// Handlers execute in priority order until one finds a match.
/// </summary>
public interface ITransferMatchingPipeline
{
    /// <summary>
    /// Attempts to find transfer matches for a transaction across candidate transactions.
    /// </summary>
    Task<TransferMatchResult> FindMatchAsync(
        Transaction transaction,
        IReadOnlyList<Transaction> candidateTransactions,
        TransferMatchingContext? context = null,
        CancellationToken ct = default);

    /// <summary>
    /// Finds matches for multiple transactions using batch optimization.
    /// </summary>
    Task<IReadOnlyList<(Transaction Source, TransferMatchResult? Match)>> FindMatchesBatchAsync(
        IReadOnlyList<Transaction> transactions,
        IReadOnlyList<Transaction> allCandidates,
        TransferMatchingContext? context = null,
        CancellationToken ct = default);
}
