using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Remembers user-confirmed transfer relationships so future transfers
/// can be auto-confirmed with high confidence.
///
/// Created automatically from confirmed TransferLinks, but manually-confirmed
/// transfers (not from TransferLink) do NOT create patterns.
///
/// Deactivated when:
/// - User explicitly deactivates a pattern
/// - A transfer link is rejected (destination was wrong)
/// - The account is deleted
/// </summary>
public partial class TransferPattern : Entity<TransferPatternId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private TransferPattern() : base() { } // EF Core

    public TransferPattern(
        TransferPatternId id,
        AccountId outgoingAccountId,
        AccountId incomingAccountId,
        TransactionId outgoingSample,
        TransactionId incomingSample,
        string normalizedPayeePattern)
        : base(id)
    {
        // Only the account ids are null-checked; the payee pattern is stored without normalizing
        // it here.
        OutgoingAccountId = outgoingAccountId ?? throw new ArgumentNullException(nameof(outgoingAccountId));
        IncomingAccountId = incomingAccountId ?? throw new ArgumentNullException(nameof(incomingAccountId));
        OutgoingTransactionIdSample = outgoingSample;
        IncomingTransactionIdSample = incomingSample;
        NormalizedPayeePattern = normalizedPayeePattern;
        // Creation counts as the first confirmation, but LastUsedAt stays null until
        // IncrementCount runs.
        Count = 1;
        IsActive = true;
        CreatedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Source account of learned transfers
    /// </summary>
    public AccountId OutgoingAccountId { get; private set; } = null!;

    /// <summary>
    /// Destination account of learned transfers
    /// </summary>
    public AccountId IncomingAccountId { get; private set; } = null!;

    /// <summary>
    /// Sample outgoing transaction ID (for diagnostics and display)
    /// </summary>
    public TransactionId? OutgoingTransactionIdSample { get; private set; }

    /// <summary>
    /// Sample incoming transaction ID (for diagnostics and display)
    /// </summary>
    public TransactionId? IncomingTransactionIdSample { get; private set; }

    /// <summary>
    /// Normalized payee pattern (lowercase, trimmed, punctuation removed).
    /// What the transfer was "paying."
    /// </summary>
    public string NormalizedPayeePattern { get; private set; } = null!;

    /// <summary>
    /// How many times this pattern has been confirmed (weights confidence)
    /// </summary>
    public int Count { get; private set; }

    /// <summary>
    /// Whether this pattern is currently active for matching
    /// </summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// When this pattern was created
    /// </summary>
    public DateTime CreatedAt { get; private set; } = DateTime.UtcNow;

    /// <summary>
    /// Last time this pattern was used to auto-confirm a transfer
    /// </summary>
    public DateTime? LastUsedAt { get; private set; }

    /// <summary>
    /// Increments the confirmation count when the same transfer pattern is confirmed again
    /// </summary>
    public void IncrementCount()
    {
        // Nothing caps or checks this; an int overflow would wrap only after about 2.1 billion
        // confirmations.
        Count++;
        LastUsedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Deactivates this pattern so it no longer participates in auto-confirmation
    /// </summary>
    public void Deactivate()
    {
        // Deactivation keeps Count, so Activate restores the earlier weight.
        IsActive = false;
    }

    /// <summary>
    /// Reactivates this pattern
    /// </summary>
    public void Activate()
    {
        IsActive = true;
    }

    /// <summary>
    /// Updates the normalized payee pattern (e.g., more generic matching logic)
    /// </summary>
    public void UpdatePayeePattern(string normalizedPayeePattern)
    {
        // Changing the pattern can collide with another pattern that has the same account pair;
        // nothing here checks for that.
        NormalizedPayeePattern = normalizedPayeePattern;
    }
}
