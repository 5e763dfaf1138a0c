using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Links matching withdrawal and deposit transactions between different accounts
/// that represent the same physical transfer of funds.
/// E.g., withdrawal description contains "TRANSFER TO CARD -1234"
/// and deposit description contains "Payment from Checking - 5678"
/// </summary>
public partial class TransferLink : Entity<TransferLinkId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private TransferLink() : base() { } // EF Core

    public TransferLink(
        TransferLinkId id,
        TransactionId outgoingTransactionId,
        TransactionId incomingTransactionId,
        AccountId outgoingAccountId,
        AccountId incomingAccountId)
        : base(id)
    {
        // The constructor does not check that the two transactions or the two accounts differ.
        OutgoingTransactionId = outgoingTransactionId;
        IncomingTransactionId = incomingTransactionId;
        OutgoingAccountId = outgoingAccountId;
        IncomingAccountId = incomingAccountId;
        // Every link starts Pending; match details are filled in separately through
        // SetMatchDetails.
        TransferStatus = TransferStatus.Pending;
    }

    /// <summary>
    /// The withdrawal-side transaction (money leaving the source account)
    /// </summary>
    public TransactionId OutgoingTransactionId { get; private set; }

    /// <summary>
    /// The deposit-side transaction (money arriving at the destination account)
    /// </summary>
    public TransactionId IncomingTransactionId { get; private set; }

    /// <summary>
    /// Source account of the transfer (outgoing/debit side)
    /// </summary>
    public AccountId OutgoingAccountId { get; private set; }

    /// <summary>
    /// Destination account of the transfer (incoming/credit side)
    /// </summary>
    public AccountId IncomingAccountId { get; private set; }

    /// <summary>
    /// Link lifecycle status
    /// </summary>
    public TransferStatus TransferStatus { get; private set; }

    /// <summary>
    /// When this link was created
    /// </summary>
    public DateTime CreatedAt { get; private set; } = DateTime.UtcNow;

    /// <summary>
    /// When this link was confirmed (if applicable)
    /// </summary>
    public DateTime? ConfirmedAt { get; private set; }

    // --- Match details (populated by the linking algorithm) ---

    /// <summary>
    /// Confidence score (0-100) from the matching algorithm
    /// </summary>
    public int? ConfidenceScore { get; private set; }

    /// <summary>
    /// Absolute amount difference between the matched transactions (in dollars)
    /// </summary>
    public decimal? AmountDifference { get; private set; }

    /// <summary>
    /// Days between the outgoing and incoming transaction dates
    /// </summary>
    public int? TransactionDaysApart { get; private set; }

    /// <summary>
    /// Two-digit account lookup on the outgoing description
    /// </summary>
    public string? OutgoingAccountHint { get; private set; }

    /// <summary>
    /// Two-digit account lookup on the incoming description
    /// </summary>
    public string? IncomingAccountHint { get; private set; }

    /// <summary>
    /// JSON string containing all match candidates ranked by score.
    /// Each candidate includes: Score, OutgoingTxId, IncomingTxId, OutgoingAccountId,
    /// IncomingAccountId, OutgoingAccountName, IncomingAccountName, OutgoingPayee,
    /// IncomingPayee, OutgoingAmount, IncomingAmount, OutgoingPostedDate, IncomingPostedDate,
    /// OutgoingModified, IncomingModified, ResolvedAccountName.
    /// </summary>
    public string? DetectedAccountsPayload { get; private set; }

    /// <summary>
    /// Allowed from any status, including Rejected; every call moves ConfirmedAt to the current UTC
    /// time.
    /// </summary>
    public void Confirm()
    {
        TransferStatus = TransferStatus.Confirmed;
        ConfirmedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// ConfirmedAt is kept if the link was confirmed earlier.
    /// </summary>
    public void Reject()
    {
        TransferStatus = TransferStatus.Rejected;
    }

    /// <summary>
    /// Sets match detail fields populated by the matching algorithm
    /// </summary>
    public void SetMatchDetails(
        int confidenceScore,
        decimal? amountDifference,
        int? transactionDaysApart,
        string? outgoingAccountHint,
        string? incomingAccountHint,
        string? detectedAccountsPayload)
    {
        // Every field is overwritten, so nulls clear earlier values.
        ConfidenceScore = confidenceScore;
        AmountDifference = amountDifference;
        TransactionDaysApart = transactionDaysApart;
        OutgoingAccountHint = outgoingAccountHint;
        IncomingAccountHint = incomingAccountHint;
        DetectedAccountsPayload = detectedAccountsPayload;
    }
}

/// <summary>
/// Status of a transfer link between two transactions
/// </summary>
public enum TransferStatus
{
    /// <summary>Awaiting user review</summary>
    Pending,

    /// <summary>User confirmed this is a legitimate transfer</summary>
    Confirmed,

    /// <summary>User rejected this match (not actually a transfer)</summary>
    Rejected
}
