/*
 * Stages a transaction imported from a bank provider for review before it becomes a ledger
 * transaction. A new record starts in ForReview. MatchToTransaction moves it to Matched, and
 * ClearTransactionMatch moves a Matched record back to ForReview. Accept and Exclude move it to
 * Accepted or Excluded from either of those two states, and Restore returns an excluded record to
 * ForReview. SetMatchInfo only stores a suggested match without changing Status, and
 * HasPotentialMatch reports on that suggestion. Each mutator calls UpdateModifiedTimestamp.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Represents a transaction imported from a bank provider (Plaid or SimpleFIN).
/// </summary>
[Obsolete("Use Transaction with Status = Downloaded instead. Will be removed after migration completes.")]
public class PendingBankTransaction : Entity<PendingBankTransactionId>
{
    public LinkedBankAccountId LinkedAccountId { get; private set; }
    public AccountId InternalAccountId { get; private set; }
    public string ExternalTransactionId { get; private set; }
    public DateTime Date { get; private set; }
    public decimal Amount { get; private set; }
    public string PayeeName { get; private set; }
    public string? MerchantName { get; private set; }
    public string? PlaidCategory { get; private set; }
    public PendingTransactionStatus Status { get; private set; }
    public CategoryId? AssignedCategoryId { get; private set; }
    public PayeeId? MatchedPayeeId { get; private set; }
    public TransactionId? MatchedTransactionId { get; private set; }
    /// <summary>
    /// MatchConfidencePercent, MatchType and MatchReason are set only by SetMatchInfo and stay null
    /// otherwise; the percentage is stored without a range check.
    /// </summary>
    public int? MatchConfidencePercent { get; private set; }
    public string? MatchType { get; private set; }
    public string? MatchReason { get; private set; }
    public string? Memo { get; private set; }
    public bool IsPending { get; private set; }
    /// <summary>
    /// The constructor stamps ImportedAt with DateTime.UtcNow; ProcessedAt is set by Accept or
    /// Exclude and cleared by Restore.
    /// </summary>
    public DateTime ImportedAt { get; private set; }
    public DateTime? ProcessedAt { get; private set; }
    /// <summary>
    /// Set only by Accept.
    /// </summary>
    public TransactionId? CreatedTransactionId { get; private set; }

    // Navigation property
    public LinkedBankAccount LinkedAccount { get; private set; } = null!;

    // EF Core
    private PendingBankTransaction() { }

    public PendingBankTransaction(
        PendingBankTransactionId id,
        LinkedBankAccountId linkedAccountId,
        AccountId internalAccountId,
        string externalTransactionId,
        DateTime date,
        decimal amount,
        string payeeName,
        bool isPending = false)
        : base(id)
    {
        // External id and payee name are checked with Guard, while the amount may have any sign,
        // including zero.
        Guard.NotNullOrWhiteSpace(externalTransactionId, nameof(externalTransactionId));
        Guard.NotNullOrWhiteSpace(payeeName, nameof(payeeName));

        LinkedAccountId = linkedAccountId;
        InternalAccountId = internalAccountId;
        ExternalTransactionId = externalTransactionId;
        Date = date;
        Amount = amount;
        PayeeName = payeeName;
        IsPending = isPending;
        // Every new record starts in ForReview, whatever the value of isPending.
        Status = PendingTransactionStatus.ForReview;
        ImportedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Creates a pending transaction from Plaid data.
    /// </summary>
    public static PendingBankTransaction CreateFromPlaid(
        LinkedBankAccountId linkedAccountId,
        AccountId internalAccountId,
        string plaidTransactionId,
        DateTime date,
        decimal amount,
        string name,
        string? merchantName = null,
        string? category = null,
        bool isPending = false)
    {
        // Merchant and category have no constructor parameters, so the object initializer sets
        // them through the private setters.
        return new PendingBankTransaction(
            PendingBankTransactionId.New(),
            linkedAccountId,
            internalAccountId,
            plaidTransactionId,
            date,
            amount,
            name,
            isPending)
        {
            MerchantName = merchantName,
            PlaidCategory = category
        };
    }

    /// <summary>
    /// Assigns a user-selected category.
    /// </summary>
    public void AssignCategory(CategoryId categoryId)
    {
        AssignedCategoryId = categoryId;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Clears the assigned category.
    /// </summary>
    public void ClearCategory()
    {
        AssignedCategoryId = null;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Matches to an existing payee.
    /// </summary>
    public void MatchToPayee(PayeeId payeeId)
    {
        MatchedPayeeId = payeeId;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Clears the payee match.
    /// </summary>
    public void ClearPayeeMatch()
    {
        MatchedPayeeId = null;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Matches to an existing transaction (for deduplication).
    /// </summary>
    public void MatchToTransaction(TransactionId transactionId)
    {
        MatchedTransactionId = transactionId;
        // Unlike SetMatchInfo, this also moves Status to Matched, which makes HasPotentialMatch
        // false and keeps CanAccept true.
        Status = PendingTransactionStatus.Matched;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets match information from the enhanced matching service.
    /// </summary>
    public void SetMatchInfo(
        TransactionId matchedTransactionId,
        int confidencePercent,
        string matchType,
        string matchReason)
    {
        // Status is left unchanged, so a ForReview record with this match reports
        // HasPotentialMatch true until MatchToTransaction or ClearTransactionMatch is called.
        MatchedTransactionId = matchedTransactionId;
        MatchConfidencePercent = confidencePercent;
        MatchType = matchType;
        MatchReason = matchReason;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Clears the transaction match.
    /// </summary>
    public void ClearTransactionMatch()
    {
        MatchedTransactionId = null;
        // Only a Matched record falls back to ForReview; MatchConfidencePercent, MatchType and
        // MatchReason are left as they were.
        if (Status == PendingTransactionStatus.Matched)
        {
            Status = PendingTransactionStatus.ForReview;
        }
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets the memo/notes.
    /// </summary>
    public void SetMemo(string? memo)
    {
        Memo = memo;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Accepts this transaction and creates the real transaction.
    /// </summary>
    public void Accept(TransactionId createdTransactionId)
    {
        // Accepting is allowed only from ForReview or Matched, the same states CanAccept checks;
        // an Accepted or Excluded record fails the Guard.Require check.
        Guard.Require(Status == PendingTransactionStatus.ForReview || Status == PendingTransactionStatus.Matched,
            "Only transactions in ForReview or Matched status can be accepted.");

        Status = PendingTransactionStatus.Accepted;
        ProcessedAt = DateTime.UtcNow;
        // Keeps the id of the ledger transaction created from this record.
        CreatedTransactionId = createdTransactionId;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Excludes this transaction from the ledger.
    /// </summary>
    public void Exclude()
    {
        Guard.Require(Status == PendingTransactionStatus.ForReview || Status == PendingTransactionStatus.Matched,
            "Only transactions in ForReview or Matched status can be excluded.");

        Status = PendingTransactionStatus.Excluded;
        // ProcessedAt records when the record was excluded, and CreatedTransactionId is not set.
        ProcessedAt = DateTime.UtcNow;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Restores an excluded transaction back to ForReview.
    /// </summary>
    public void Restore()
    {
        Guard.Require(Status == PendingTransactionStatus.Excluded,
            "Only excluded transactions can be restored.");

        Status = PendingTransactionStatus.ForReview;
        // Clearing ProcessedAt makes the restored record look unprocessed again, so it can then be
        // accepted or excluded.
        ProcessedAt = null;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Updates the pending status (when bank confirms posting).
    /// </summary>
    public void UpdatePendingStatus(bool isPending)
    {
        // Only this flag changes; Status and the review flow are not affected.
        IsPending = isPending;
        UpdateModifiedTimestamp();
    }

    public bool CanAccept => Status == PendingTransactionStatus.ForReview || Status == PendingTransactionStatus.Matched;
    public bool CanExclude => Status == PendingTransactionStatus.ForReview || Status == PendingTransactionStatus.Matched;
    /// <summary>
    /// Zero counts as neither debit nor credit. For example, an amount of -25.40 gives IsDebit true
    /// and AbsoluteAmount 25.40.
    /// </summary>
    public bool IsDebit => Amount < 0;
    public bool IsCredit => Amount > 0;
    public decimal AbsoluteAmount => Math.Abs(Amount);
    /// <summary>
    /// Only a null MerchantName falls back to PayeeName; an empty merchant name is shown as empty.
    /// </summary>
    public string DisplayName => MerchantName ?? PayeeName;
    /// <summary>
    /// True only for a suggestion stored by SetMatchInfo while the record is still ForReview; after
    /// MatchToTransaction the status is Matched and this is false.
    /// </summary>
    public bool HasPotentialMatch => MatchedTransactionId is not null && Status == PendingTransactionStatus.ForReview;
}
