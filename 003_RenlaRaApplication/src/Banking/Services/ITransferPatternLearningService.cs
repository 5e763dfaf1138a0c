using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Service for learning transfer matching patterns from confirmed transfer links.
/// Captures distinctive phrases, reference number formats, and source-specific strategies.
/// </summary>
public interface ITransferPatternLearningService
{
    /// <summary>
    /// Learns from a confirmed transfer match, building and updating patterns.
    /// Extracts distinctive phrases, reference number formats, and match strategy.
    /// </summary>
    /// <param name="confirmedLink">The confirmed transfer link that was matched.</param>
    /// <param name="outgoingTransaction">The outgoing (debit) transaction.</param>
    /// <param name="incomingTransaction">The incoming (credit) transaction.</param>
    /// <param name="ct">Cancellation token.</param>
    Task LearnFromConfirmedMatchAsync(
        TransferLink confirmedLink,
        Transaction outgoingTransaction,
        Transaction incomingTransaction,
        CancellationToken ct = default);

    /// <summary>
    /// Learns from multiple confirmed transfer matches in batch.
    /// More efficient than calling LearnFromConfirmedMatchAsync repeatedly.
    /// </summary>
    /// <param name="confirmedMatches">List of confirmed transfer matches as tuples.</param>
    /// <param name="ct">Cancellation token.</param>
    Task LearnFromBatchAsync(
        IEnumerable<(TransferLink Link, Transaction OutgoingTransaction, Transaction IncomingTransaction)> confirmedMatches,
        CancellationToken ct = default);
}
