using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Matching;

/// <summary>
/// Interface for chain-of-responsibility handlers that attempt to match transfer pairs.
/// Each handler implements a specific matching strategy (reference, metadata, amount+date, description).
/// </summary>
public interface ITransferMatchHandler
{
    /// <summary>
    /// Priority order for handler execution (lower values execute first).
    /// </summary>
    int Priority { get; }

    /// <summary>
    /// Name of this handler for logging and debugging.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Attempts to match a transaction against a list of candidates.
    /// Returns a TransferMatchResult with IsMatch=true if successful, or NoMatch if not.
    /// </summary>
    Task<TransferMatchResult> TryMatchAsync(
        Transaction transaction,
        IReadOnlyList<Transaction> candidates,
        TransferMatchingContext context,
        CancellationToken ct = default);
}
