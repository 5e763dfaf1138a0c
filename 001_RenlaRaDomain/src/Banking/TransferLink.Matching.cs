using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Banking;

// Members the transfer matching code calls (Application Banking): factories that record the
// matched amount and dates, and how the match was found.
public partial class TransferLink
{
    /// <summary>Absolute amount moved between the two accounts.</summary>
    public decimal Amount { get; private set; }

    /// <summary>Which matcher proposed the link (e.g. "HistoricalPattern"); null for manual links.</summary>
    public string? MatchMethod { get; private set; }

    /// <summary>Why the matcher proposed the link.</summary>
    public string? MatchReason { get; private set; }

    public bool IsConfirmed => TransferStatus == TransferStatus.Confirmed;

    /// <summary>Match confidence 0-100; 0 when none was recorded.</summary>
    public int MatchConfidence => ConfidenceScore ?? 0;

    /// <summary>A link proposed by a matcher, waiting for review.</summary>
    public static TransferLink Create(
        TransactionId outgoingTransactionId,
        TransactionId incomingTransactionId,
        AccountId outgoingAccountId,
        AccountId incomingAccountId,
        decimal amount,
        DateOnly outgoingDate,
        DateOnly incomingDate,
        int confidence,
        string? matchMethod,
        string? matchReason)
    {
        var link = New(outgoingTransactionId, incomingTransactionId, outgoingAccountId, incomingAccountId, amount, outgoingDate, incomingDate);
        link.ConfidenceScore = confidence;
        link.MatchMethod = matchMethod;
        link.MatchReason = matchReason;
        return link;
    }

    /// <summary>A link the user (or a sure match) confirmed at once.</summary>
    public static TransferLink CreateConfirmed(
        TransactionId outgoingTransactionId,
        TransactionId incomingTransactionId,
        AccountId outgoingAccountId,
        AccountId incomingAccountId,
        decimal amount,
        DateOnly outgoingDate,
        DateOnly incomingDate)
    {
        var link = New(outgoingTransactionId, incomingTransactionId, outgoingAccountId, incomingAccountId, amount, outgoingDate, incomingDate);
        link.Confirm();
        return link;
    }

    /// <summary>Records a new confidence and the reason for it.</summary>
    public void UpdateConfidence(int confidence, string? matchReason)
    {
        ConfidenceScore = confidence;
        MatchReason = matchReason;
    }

    private static TransferLink New(
        TransactionId outgoingTransactionId,
        TransactionId incomingTransactionId,
        AccountId outgoingAccountId,
        AccountId incomingAccountId,
        decimal amount,
        DateOnly outgoingDate,
        DateOnly incomingDate) =>
        new(TransferLinkId.New(), outgoingTransactionId, incomingTransactionId, outgoingAccountId, incomingAccountId)
        {
            Amount = Math.Abs(amount),
            TransactionDaysApart = Math.Abs(incomingDate.DayNumber - outgoingDate.DayNumber)
        };
}
