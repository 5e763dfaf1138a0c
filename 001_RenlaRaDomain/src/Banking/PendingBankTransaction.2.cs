using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Transaction from a bank sync provider waiting to be reviewed/matched
/// </summary>
public class PendingBankTransaction : AggregateRoot<PendingBankTransactionId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private PendingBankTransaction() : base() { } // EF Core

    public PendingBankTransaction(
        PendingBankTransactionId id,
        LinkedBankAccountId linkedAccountId,
        string externalId,
        DateTime postedDate,
        TransactionAmount amount,
        string description,
        string source,
        string status)
        : base(id)
    {
        // Every required field is null-checked; an empty description or external id is still
        // accepted.
        LinkedAccountId = linkedAccountId ?? throw new ArgumentNullException(nameof(linkedAccountId));
        ExternalId = externalId ?? throw new ArgumentNullException(nameof(externalId));
        PostedDate = postedDate;
        Amount = amount ?? throw new ArgumentNullException(nameof(amount));
        Description = description ?? throw new ArgumentNullException(nameof(description));
        Source = source ?? throw new ArgumentNullException(nameof(source));
        Status = status ?? throw new ArgumentNullException(nameof(status));
        ImportedAt = DateTime.UtcNow;
        // New rows always enter the review queue as ForReview with a UTC import time.
        PendingStatus = PendingTransactionStatus.ForReview;
    }

    /// <summary>
    /// Reference to the linked bank account
    /// </summary>
    public LinkedBankAccountId LinkedAccountId { get; private set; } = null!;

    /// <summary>
    /// Optional reference to the BankConnection that synced this transaction.
    /// Populated during sync processing from LinkedBankAccount.BankConnectionId.
    /// Nullable for manually imported transactions.
    /// </summary>
    public BankConnectionId? BankConnectionId { get; private set; }

    /// <summary>
    /// Provider's unique transaction ID (e.g., SimpleFIN signature, Plaid transaction_id).
    /// Values stored as raw strings; BankConnectionId type is UlidId subclass.
    /// </summary>
    public string ExternalId { get; private set; } = null!;

    /// <summary>
    /// Date the transaction was posted at the bank (or by the provider if not populated by POST DATE)
    /// </summary>
    public DateTime PostedDate { get; private set; }

    /// <summary>
    /// Date the transaction occurred
    /// NOTE: TransactionDate is not stored on pending transactions. Use PostedDate for matching.
    /// </summary>
    [Obsolete("TransactionDate is derived from PostedDate. Use PostedDate directly.")]
    public DateTime TransactionDate => PostedDate;

    /// <summary>
    /// Amount of the transaction (always positive, direction indicated by Status/PendingStatus)
    /// </summary>
    public TransactionAmount Amount { get; private set; } = null!;

    /// <summary>
    /// Original description from the provider
    /// </summary>
    public string Description { get; private set; } = null!;

    /// <summary>
    /// Source of this transaction (e.g., SimpleFIN, Plaid, Manual)
    /// </summary>
    public string Source { get; private set; } = null!;

    /// <summary>
    /// Current status (pending or posted)
    /// </summary>
    public string Status { get; private set; } = null!;

    /// <summary>
    /// Current processing status in our review workflow
    /// </summary>
    public PendingTransactionStatus PendingStatus { get; private set; }

    /// <summary>
    /// Account's running balance after this transaction (null if not provided by sync)
    /// </summary>
    public decimal? RunningBalance { get; private set; }

    /// <summary>
    /// Optional memo/note from provider
    /// </summary>
    public string? Memo { get; private set; }

    /// <summary>
    /// Payee extracted from description (initially null)
    /// </summary>
    public string? Payee { get; private set; }

    /// <summary>
    /// Category suggested by the provider or extracted (initially null)
    /// </summary>
    public string? Category { get; private set; }

    /// <summary>
    /// When this transaction was imported into our system
    /// </summary>
    public DateTime ImportedAt { get; private set; }

    /// <summary>
    /// This is set when the object is created, so on a new row it can differ slightly from
    /// ImportedAt.
    /// </summary>
    public DateTime CreatedAt { get; private set; } = DateTime.UtcNow;

    /// <summary>
    /// If matched with an existing transaction, this is its ID
    /// </summary>
    public TransactionId? MatchedTransactionId { get; private set; }

    /// <summary>
    /// Updates the running balance from sync data
    /// </summary>
    public void UpdateBalance(decimal? balance) => RunningBalance = balance;

    /// <summary>
    /// Updates pending transaction details (memo, payee, category, status)
    /// </summary>
    public void UpdateDetails(string? memo, string? payee, string? category, string? status = null)
    {
        // Null means leave unchanged, so these fields cannot be cleared here; use UpdatePayee or
        // UpdateCategory instead.
        if (memo != null) Memo = memo;
        if (payee != null) Payee = payee;
        if (category != null) Category = category;
        if (status != null)
        {
            // Comparisons use exact lowercase strings, so "Posted" would not raise the event.
            var oldStatus = Status;
            Status = status;

            // Raise domain event if transaction becomes posted
            if (status == "posted" && oldStatus == "pending")
            {
                // The event is an anonymous object, so handlers cannot match it by a named type.
                AddDomainEvent(new
                {
                    PendingTransactionId = Id,
                    LinkedAccountId,
                    ExternalId,
                    Amount.Amount,
                    Description,
                    PostedDate,
                    Timestamp = DateTime.UtcNow
                });
            }
        }
    }

    /// <summary>
    /// Updates the payee for this transaction
    /// </summary>
    public void UpdatePayee(string? payee) => Payee = payee;

    /// <summary>
    /// Updates the category for this transaction
    /// </summary>
    public void UpdateCategory(string? category) => Category = category;

    /// <summary>
    /// Links this pending transaction to an existing manual transaction
    /// </summary>
    public void MatchWithExisting(TransactionId transactionId)
    {
        // Excluded transactions can still be matched; only Matched and Accepted are final for this
        // call.
        if (PendingStatus == PendingTransactionStatus.Matched)
            throw new InvalidOperationException("Transaction is already matched");

        if (PendingStatus == PendingTransactionStatus.Accepted)
            throw new InvalidOperationException("Transaction has already been accepted as new");

        // The match overwrites any earlier MatchedTransactionId.
        MatchedTransactionId = transactionId;
        PendingStatus = PendingTransactionStatus.Matched;

        AddDomainEvent(new
        {
            PendingTransactionId = Id,
            MatchedTransactionId = transactionId,
            LinkedAccountId,
            ExternalId,
            Timestamp = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Accepts this transaction as a new manual entry
    /// </summary>
    public void AcceptAsNew()
    {
        // Accepting twice is a quiet no-op, while accepting a matched row throws.
        if (PendingStatus == PendingTransactionStatus.Matched)
            throw new InvalidOperationException("Cannot accept a transaction that has been matched with existing");

        if (PendingStatus == PendingTransactionStatus.Accepted)
            return;

        PendingStatus = PendingTransactionStatus.Accepted;

        AddDomainEvent(new
        {
            PendingTransactionId = Id,
            LinkedAccountId,
            ExternalId,
            Timestamp = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Marks this transaction as excluded from review
    /// </summary>
    public void Exclude()
    {
        // A matched row can still be excluded; its MatchedTransactionId is kept.
        if (PendingStatus == PendingTransactionStatus.Accepted)
            throw new InvalidOperationException("Cannot exclude an accepted transaction");

        // Excluding is not made idempotent, so each call raises another event.
        PendingStatus = PendingTransactionStatus.Excluded;

        AddDomainEvent(new
        {
            PendingTransactionId = Id,
            LinkedAccountId,
            ExternalId,
            Timestamp = DateTime.UtcNow
        });
    }
}

/// <summary>
/// Processing status of a pending transaction
/// </summary>
public enum PendingTransactionStatus
{
    /// <summary>Waiting for user review</summary>
    ForReview = 0,

    /// <summary>Linked to an existing manual transaction</summary>
    Matched = 1,

    /// <summary>Accepted as a new transaction</summary>
    Accepted = 2,

    /// <summary>Excluded from review</summary>
    Excluded = 3
}
