using RenlaRa.Domain.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions.Events;
using RenlaRa.Domain.Vendors;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Transaction aggregate root representing a single financial transaction.
/// Core aggregate for Financial Transactions bounded context.
/// </summary>
#region Class Documentation

/// <summary>
/// Transaction aggregate root representing a single financial transaction.
///
/// <para><b>Semantic Meaning:</b></para>
/// <para>
/// This aggregate represents the atomic unit of financial reality in RenlaRa.
/// A transaction captures a single monetary event that affects account balances,
/// categorized into a specific type (standard, investment, or automated import).
/// Transactions are the foundation of double-entry bookkeeping and provide the
/// primary mechanism for recording all financial activity.
/// </para>
///
/// <para><b>Business Rules &amp; Invariants:</b></para>
/// <list type="bullet">
/// <item><description>Amount cannot be zero</description></item>
/// <item><description>Payee name cannot be empty</description></item>
/// <item><description>Currency cannot be changed after creation</description></item>
/// <item><description>Cleared/Reconciled transactions are immutable except for metadata</description></item>
/// <item><description>Voided transactions cannot be modified</description></item>
/// <item><description>Splits must sum to the total transaction amount</description></item>
/// <item><description>Transfer pairs must reference each other bidirectionally</description></item>
/// </list>
///
/// <para><b>Bounded Context Ownership:</b></para>
/// <para>
/// Financial Transactions Context is the authoritative owner of this aggregate.
/// Transaction identity, lifecycle, status, amounts, dates, and payee information
/// are owned and controlled by this context. Categories, Banking (transaction source), Reporting, and UI
/// are downstream consumers that reference transactions but do not modify their core properties.
/// Changes to transactions must go through this aggregate root to maintain consistency and invariants.
/// </para>
///
/// <para><b>Key Relationships:</b></para>
/// <list type="number">
/// <item><description>Transaction → Account (N:1) - Many transactions belong to one account. Ownership: Transactions. Source: Accounts.</description></item>
/// <item><description>Transaction → Splits (1:N) - One transaction can have multiple splits. Ownership: Transactions.</description></item>
/// <item><description>Transaction → Transfer Pair (1:1) - A transfer has a paired transaction. Ownership: Transactions.</description></item>
/// <item><description>Transaction → Category (N:1) - Many transactions can reference one category. Ownership: Transactions. Source: Categories.</description></item>
/// <item><description>Transaction → Tags (N:M) - Many transactions can reference many tags. Ownership: Transactions. Source: Tags.</description></item>
/// </list>
///
/// <para><b>Lifecycle Ownership:</b></para>
/// <list type="bullet">
/// <item><description><b>Created by:</b> User (manual entry), Banking Context (import), or split/transfer operations. Creates TransactionCreatedEvent.</description></item>
/// <item><description><b>Owned by:</b> Financial Transactions Context - Core transaction lifecycle, splits, and transfer management are owned here.</description></item>
/// <item><description><b>Consumed by:</b> Categories (category changes trigger rule recalculation), Accounting (balance calculations),
/// Banking (import reconciliation), Reporting (financial analysis), and UI (display and editing interfaces).</description></item>
/// <item><description><b>Deleted/Cleared when:</b> User manually deletes, status transitions to Cleared/Reconciled/Void.
/// Cleared and reconciled transactions are immutable except for metadata, voided transactions cannot be modified.</description></item>
/// </list>
///
/// <para><b>Context Boundary Declaration:</b></para>
/// <para>
/// The Financial Transactions Context is responsible for the complete transaction lifecycle:
/// creation, validation, splitting, transferring, status management, and deletion, including
/// transaction categorization, tagging, and rule-based automation.
/// </para>
/// <para>
/// Categories Context owns categorization engine and rule execution - references transaction IDs but does not
/// modify core properties. Accounting Context consumes transaction events to calculate balances. Banking Context
/// imports external transactions but transaction import logic resides here. Reporting Context reads transaction data
/// for analysis. UI Context renders transaction data from queries.
/// </para>
///
/// <para><b>Key Domain Events:</b></para>
/// <list type="bullet">
/// <item><description>TransactionCreatedEvent - When transaction is created</description></item>
/// <item><description>TransactionSplitEvent - When converted to split</description></item>
/// <item><description>TransactionLinkedAsTransferEvent - When linked as a transfer</description></item>
/// <item><description>TransactionVoidedEvent - When transaction is voided</description></item>
/// <item><description>TransactionCategorizedEvent - When assigned to a category</description></item>
/// </list>
/// </summary>
#endregion
public class Transaction : AggregateRoot<TransactionId>
{
    #region Core Properties

    /// <summary>
    /// Gets the account this transaction belongs to.
    /// </summary>
    public AccountId AccountId { get; private set; } = null!;
    
    /// <summary>
    /// Gets the transaction date.
    /// </summary>
    public DateOnly Date { get; private set; }
    
    /// <summary>
    /// Gets the post date (when the transaction actually posted to the account).
    /// </summary>
    public DateOnly? PostDate { get; private set; }
    
    /// <summary>
    /// Gets the cleared date (when the transaction was cleared by the bank).
    /// </summary>
    public DateOnly? ClearedDate { get; private set; }
    
    /// <summary>
    /// Gets the transaction amount.
    /// Negative = debit (money out), Positive = credit (money in).
    /// </summary>
    public Money Amount { get; private set; } = null!;
    
    /// <summary>
    /// Gets the original amount before User edits.
    /// </summary>
    public Money? OriginalAmount { get; private set; }
    
    /// <summary>
    /// Gets the payee name from the original import/entry.
    /// </summary>
    public string PayeeOriginalName { get; private set; } = null!;
    
    /// <summary>
    /// Gets the User-edited display name.
    /// </summary>
    public string PayeeDisplayName { get; private set; } = null!;
    
    /// <summary>
    /// Gets the resolved payee ID (nullable if not yet matched).
    /// </summary>
    public PayeeId? PayeeId { get; private set; }
    
    /// <summary>
    /// Gets the memo/notes.
    /// </summary>
    public string? Memo { get; private set; }
    
    /// <summary>
    /// Gets the check number (if applicable).
    /// </summary>
    public string? CheckNumber { get; private set; }
    
    /// <summary>
    /// Gets the reference number.
    /// </summary>
    public string? Reference { get; private set; }
    
    /// <summary>
    /// Gets the transaction code/type.
    /// </summary>
    public TransactionCode TransactionCode { get; private set; }
    
    /// <summary>
    /// Gets the transaction status.
    /// </summary>
    public TransactionStatus Status { get; private set; }
    
    /// <summary>
    /// Gets the category ID for this transaction.
    /// </summary>
    public CategoryId? CategoryId { get; private set; }
    
    /// <summary>
    /// Gets how this transaction was categorized.
    /// </summary>
    public CategorySource CategorySource { get; private set; }
    
    /// <summary>
    /// Gets the business type for this transaction (Personal/Business/Mixed).
    /// For splits, this defaults to Personal and should be set per-split for mixed splits.
    /// </summary>
    public BusinessType BusinessType { get; private set; }
    
    /// <summary>
    /// Gets the business percentage (0-100) when BusinessType is Mixed.
    /// Indicates what portion of the transaction is business-related.
    /// </summary>
    public decimal? BusinessPortion { get; private set; }
    
    /// <summary>
    /// Gets the business ID this transaction belongs to (if BusinessType is Business or Mixed).
    /// </summary>
    public BusinessId? BusinessId { get; private set; }
    
    /// <summary>
    /// Gets the paired transaction ID for transfers.
    /// </summary>
    public TransactionId? TransferPairId { get; private set; }
    
    /// <summary>
    /// Gets the recurring transaction ID (if generated from schedule).
    /// </summary>
    public RecurringTransactionId? RecurringId { get; private set; }
    
    /// <summary>
    /// Gets the import ID used for deduplication.
    /// </summary>
    public string? ImportId { get; private set; }
    
    /// <summary>
    /// Gets the import source identifier.
    /// </summary>
    public string? ImportSource { get; private set; }
    
    /// <summary>
    /// Gets when the transaction was imported.
    /// </summary>
    public DateTime? ImportedAt { get; private set; }
    
    /// <summary>
    /// Gets the linked bank account ID (if imported from bank sync).
    /// </summary>
    public LinkedBankAccountId? LinkedAccountId { get; private set; }
    
    /// <summary>
    /// Gets the external transaction ID from the bank (for deduplication).
    /// </summary>
    public string? ExternalTransactionId { get; private set; }
    
    /// <summary>
    /// Gets the category from Plaid (bank's original category).
    /// </summary>
    public string? PlaidCategory { get; private set; }
    
    /// <summary>
    /// Gets whether the transaction is pending at the bank.
    /// </summary>
    public bool IsBankPending { get; private set; }
    
    /// <summary>
    /// Gets when the User accepted/rejected this transaction.
    /// </summary>
    public DateTime? ProcessedAt { get; private set; }
    
    /// <summary>
    /// Gets the match confidence percentage (0-100).
    /// </summary>
    public int? MatchConfidencePercent { get; private set; }
    
    /// <summary>
    /// Gets the match type (Imported or ManuallyEntered).
    /// </summary>
    public string? MatchType { get; private set; }
    
    /// <summary>
    /// Gets the reason for the confidence score.
    /// </summary>
    public string? MatchReason { get; private set; }
    
    /// <summary>
    /// Gets the compared transaction ID.
    /// </summary>
    public TransactionId? MatchedToTransactionId { get; private set; }
    
    /// <summary>
    /// Gets the AI-suggested category ID (set by AI categorization engine).
    /// </summary>
    public CategoryId? AiSuggestedCategoryId { get; private set; }
    
    /// <summary>
    /// Gets the AI confidence score (0-1) for the suggested category.
    /// </summary>
    public decimal? AiConfidenceScore { get; private set; }
    
    /// <summary>
    /// Gets the AI-suggested new category name (for new category suggestions, not matched to existing).
    /// </summary>
    public string? AiSuggestedCategoryName { get; private set; }
    
    /// <summary>
    /// Gets the AI-suggested parent category name (for new category suggestions).
    /// </summary>
    public string? AiSuggestedParentCategoryName { get; private set; }
    
    /// <summary>
    /// Gets the AI provider that made the suggestion.
    /// </summary>
    public string? AiProviderName { get; private set; }

    // === Categorization History ===
    
    /// <summary>
    /// Gets the categorization method that was used (Manual, Rule, AI, Split).
    /// </summary>
    public string? CategoryMethod { get; private set; }
    
    /// <summary>
    /// Gets the confidence score for the categorization (0-1).
    /// </summary>
    public decimal? CategoryConfidence { get; private set; }

    // === Vendor & Retail Intelligence ===

    /// <summary>
    /// Gets the resolved vendor ID (nullable if not yet matched to a known vendor).
    /// </summary>
    public VendorId? VendorId { get; private set; }
    

    // === Amazon Order Linkage (Retail Intelligence) ===
    
    /// <summary>
    /// Gets the linked Amazon order ID (if this transaction comes from an Amazon order).
    /// Used for linking order transactions to preserve order detail metadata.
    /// </summary>
    public AmazonOrderId? AmazonOrderId { get; private set; }

    // === Investment Properties ===
    
    /// <summary>
    /// Gets the security ID for investment transactions.
    /// </summary>
    public SecurityId? SecurityId { get; private set; }
    
    /// <summary>
    /// Gets the number of shares for investment transactions.
    /// Always a positive magnitude; the investment action gives the direction.
    /// </summary>
    public decimal? Shares { get; private set; }
    
    /// <summary>
    /// Gets the price per share at transaction time.
    /// </summary>
    public Money? PricePerShare { get; private set; }
    
    /// <summary>
    /// Gets the investment action type.
    /// </summary>
    public InvestmentAction? InvestmentAction { get; private set; }
    
    /// <summary>
    /// Gets the commission/fee for investment transactions.
    /// </summary>
    public Money? Commission { get; private set; }
    
    /// <summary>
    /// Gets whether this is an investment transaction.
    /// </summary>
    public bool IsInvestmentTransaction => SecurityId != null && InvestmentAction != null;
    
    // === Collections ===
    
    /// <summary>
    /// Gets the splits in this transaction.
    /// </summary>
    public IReadOnlyList<TransactionSplit> Splits => _splits.AsReadOnly();
    private readonly List<TransactionSplit> _splits = [];
    
    /// <summary>
    /// Gets the tag IDs assigned to this transaction.
    /// </summary>
    public IReadOnlyList<TagId> Tags => _tags.AsReadOnly();
    private readonly List<TagId> _tags = [];
    
    #endregion

    /// <summary>
    /// Private constructor for EF Core.
    /// </summary>
    private Transaction() { }
    
    /// <summary>
    /// Constructor for creating a new transaction.
    /// </summary>
    /// <param name="id">Transaction ID.</param>
    /// <param name="accountId">Account ID.</param>
    /// <param name="date">Transaction date.</param>
    /// <param name="amount">Transaction amount.</param>
    /// <param name="payeeName">Payee name.</param>
    public Transaction(
        TransactionId id,
        AccountId accountId,
        DateOnly date,
        Money amount,
        string payeeName)
        : base(id)
    {
        Guard.NotNull(accountId, nameof(accountId));
        Guard.Require(!accountId.IsEmpty, "Account ID cannot be empty.");
        
        Guard.NotNull(amount, nameof(amount));
        // A zero amount is rejected for every constructed transaction, so every factory path must
        // produce a non-zero amount.
        Guard.Require(!amount.IsZero, "Transaction amount cannot be zero.");
        
        Guard.NotNullOrWhiteSpace(payeeName, nameof(payeeName));
        
        AccountId = accountId;
        Date = date;
        Amount = amount;
        PayeeOriginalName = payeeName;
        PayeeDisplayName = payeeName;
        Status = TransactionStatus.Pending;
        
        // Infer TransactionCode from amount
        TransactionCode = amount.IsPositive 
            ? Transactions.TransactionCode.Deposit 
            : Transactions.TransactionCode.Debit;
        
        // Default to Personal business type
        BusinessType = BusinessType.Personal;
        
        // Callers that create through a factory raise this event with the display name as it
        // stands at construction, before they overwrite any fields.
        AddDomainEvent(new TransactionCreatedEvent(Id, AccountId, Date, Amount, PayeeDisplayName));
    }
    
    #region Create

    /// <summary>
    /// Creates a new transaction.
    /// Invariants enforced: amount cannot be zero, payee name cannot be empty,
    /// account ID cannot be empty, transaction currency cannot be changed after creation.
    /// </summary>
    /// <param name="accountId">The account this transaction belongs to.</param>
    /// <param name="date">Transaction date. Cannot be changed after reconciliation.</param>
    /// <param name="amount">Transaction amount. Cannot be changed after reconciliation.</param>
    /// <param name="payeeName">Payee name. Cannot be empty. Used for categorization matching.</param>
    /// <param name="code">Optional transaction code (Check, ATM, etc.).</param>
    /// <param name="memo">Optional transaction notes. Can include category hints for categorization.</param>
    /// <returns>A new Transaction instance with Pending status.</returns>
    /// <exception cref="ArgumentException">Thrown when amount is zero or payee name is empty.</exception>
    /// <exception cref="ArgumentNullException">Thrown when accountId is null.</exception>
    public static Transaction Create(
        AccountId accountId,
        DateOnly date,
        Money amount,
        string payeeName,
        TransactionCode? code = null,
        string? memo = null)
    {
        var transaction = new Transaction(TransactionId.New(), accountId, date, amount, payeeName);
        
        // An explicit code replaces the Deposit or Debit code the constructor inferred from the
        // sign.
        if (code.HasValue)
            transaction.TransactionCode = code.Value;
        
        if (!string.IsNullOrWhiteSpace(memo))
            transaction.Memo = memo;
        
        return transaction;
    }

    /// <summary>
    /// Creates a transaction imported from an external source (OFX, QIF, CSV, Plaid).
    /// Preserves original import metadata for deduplication and future matching.
    /// </summary>
    public static Transaction CreateFromImport(
        AccountId accountId,
        DateOnly date,
        Money amount,
        string originalPayeeName,
        string displayPayeeName,
        string importId,
        string importSource,
        TransactionCode? code = null,
        string? memo = null,
        DateOnly? postDate = null)
    {
        // displayPayeeName is non-nullable, so the fallback to originalPayeeName only applies when
        // a caller passes null anyway; the constructor then sets both payee names to the display
        // name, and the next line puts the original back.
        var transaction = Create(accountId, date, amount, displayPayeeName ?? originalPayeeName, code, memo);
        transaction.PayeeOriginalName = originalPayeeName;
        transaction.ImportId = importId;
        transaction.ImportSource = importSource;
        transaction.ImportedAt = DateTime.UtcNow;
        transaction.PostDate = postDate;
        return transaction;
    }

    /// <summary>
    /// Creates a transaction from bank sync (Plaid, Finicity, etc.).
    /// Tracks the source bank and external ID for deduplication.
    /// </summary>
    public static Transaction CreateFromBankDownload(
        AccountId accountId,
        DateOnly date,
        Money amount,
        string payeeName,
        LinkedBankAccountId linkedAccountId,
        string externalTransactionId,
        string? displayPayeeName = null,
        string? memo = null,
        string? plaidCategory = null,
        bool isBankPending = false)
    {
        Guard.NotNullOrWhiteSpace(externalTransactionId, nameof(externalTransactionId));

        // The constructor raises TransactionCreatedEvent before LinkedAccountId and
        // ExternalTransactionId are set, so the event does not carry the bank-sync fields.
        var transaction = new Transaction(
            TransactionId.New(),
            accountId,
            date,
            amount,
            displayPayeeName ?? payeeName);

        transaction.PayeeOriginalName = payeeName;
        transaction.Memo = memo;
        // Status is already Pending from the constructor; this assignment makes it explicit for
        // downloaded transactions.
        transaction.Status = TransactionStatus.Pending;
        transaction.LinkedAccountId = linkedAccountId;
        transaction.ExternalTransactionId = externalTransactionId;
        transaction.PlaidCategory = plaidCategory;
        transaction.IsBankPending = isBankPending;
        transaction.ImportedAt = DateTime.UtcNow;
        transaction.ImportSource = "BankSync";

        return transaction;
    }

    /// <summary>
    /// Creates balanced transaction pair for account-to-account transfer.
    /// This is the only correct way to create transfers (enforces double-entry).
    /// </summary>
    public static (Transaction from, Transaction to) CreateTransfer(
        AccountId fromAccountId,
        AccountId toAccountId,
        DateOnly date,
        Money amount,
        string? fromAccountName = null,
        string? toAccountName = null,
        string? memo = null)
    {
        // A zero amount passes this check and then fails in the constructor's non-zero guard. Only
        // negative amounts are stopped here.
        Guard.Require(!amount.IsNegative, "Transfer amount must be positive.");
        // This compares the AccountId values; it does not check whether either ID is empty. The
        // constructor checks for empty IDs.
        Guard.Require(fromAccountId != toAccountId, "Cannot transfer to the same account.");

        var fromPayee = string.IsNullOrWhiteSpace(toAccountName)
            ? "Transfer to Account"
            : $"Transfer to {toAccountName}";

        var toPayee = string.IsNullOrWhiteSpace(fromAccountName)
            ? "Transfer from Account"
            : $"Transfer from {fromAccountName}";

        // The from side carries the negated amount, so the pair sums to zero. Worked example: a
        // transfer of 100.00 produces -100.00 and +100.00.
        var fromTransaction = new Transaction(TransactionId.New(), fromAccountId, date, amount.Negate(), fromPayee);
        var toTransaction = new Transaction(TransactionId.New(), toAccountId, date, amount, toPayee);

        // Set transfer codes
        fromTransaction.TransactionCode = Transactions.TransactionCode.Transfer;
        toTransaction.TransactionCode = Transactions.TransactionCode.Transfer;

        // Link as transfer pair
        fromTransaction.TransferPairId = toTransaction.Id;
        // Both transactions get their IDs before they are linked, so each can reference the other.
        // The link here is made directly, without going through LinkAsTransfer's checks or event.
        toTransaction.TransferPairId = fromTransaction.Id;

        if (!string.IsNullOrWhiteSpace(memo))
        {
            fromTransaction.Memo = memo;
            toTransaction.Memo = memo;
        }

        return (fromTransaction, toTransaction);
    }
    #endregion

    #region Update Methods
    
    /// <summary>
    /// Updates the transaction date.
    /// Only allowed when transaction is not finalized (Cleared or Reconciled).
    /// </summary>
    public void UpdateDate(DateOnly date)
    {
        EnsureCanModify();
        
        // An unchanged date returns before the version increment and the event.
        if (Date == date)
            return;
        
        Date = date;
        IncrementVersion();
        AddDomainEvent(new TransactionUpdatedEvent(Id, "Date"));
    }
    
    /// <summary>
    /// Moves the transaction to a different account.
    /// Only allowed when transaction is not finalized (Cleared or Reconciled).
    /// </summary>
    public void MoveToAccount(AccountId newAccountId)
    {
        EnsureCanModify();
        Guard.NotNull(newAccountId, nameof(newAccountId));
        Guard.Require(!newAccountId.IsEmpty, "Account ID cannot be empty.");
        // Moving a transaction to its current account throws rather than being treated as a no-op.
        Guard.Require(newAccountId != AccountId, "Transaction is already in this account.");
        
        var oldAccountId = AccountId;
        AccountId = newAccountId;
        IncrementVersion();
        AddDomainEvent(new TransactionMovedEvent(Id, oldAccountId, newAccountId));
    }
    
    /// <summary>
    /// Updates the transaction amount.
    /// Only allowed when transaction is not finalized (Cleared or Reconciled).
    /// </summary>
    public void UpdateAmount(Money amount)
    {
        EnsureCanModify();
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(!amount.IsZero, "Transaction amount cannot be zero.");
        // Currency is fixed at creation: every amount change must keep the same currency.
        Guard.Require(amount.Currency == Amount.Currency, "Cannot change transaction currency.");
        
        // Setting the same amount again is a no-op, with no version increment and no event.
        if (Amount == amount)
            return;
        
        if (IsSplit)
        {
            var newSplitSum = _splits.Aggregate(Money.Zero(Amount.Currency), (sum, split) => sum + split.Amount);
            Guard.Require(newSplitSum == amount, $"Splits sum ({newSplitSum}) must equal transaction amount ({amount}).");
        }
        
        var oldAmount = Amount;
        // OriginalAmount records only the first value before any edit; later edits do not
        // overwrite it.
        if (OriginalAmount == null)
            OriginalAmount = oldAmount;
        
        Amount = amount;
        IncrementVersion();
        
        // Validate splits still sum correctly
        if (IsSplit)
        {
            // Amount is already assigned and the version incremented when this check runs; the
            // split sum was checked against the new amount before any change.
            ValidateSplitsSum();
        }
        
        AddDomainEvent(new TransactionAmountChangedEvent(Id, oldAmount, amount));
    }
    
    /// <summary>
    /// Updates the display payee name.
    /// Allowed for cleared transactions (only metadata change).
    /// </summary>
    public void UpdatePayeeDisplayName(string displayName)
    {
        EnsureCanModifyMetadata();
        Guard.NotNullOrWhiteSpace(displayName, nameof(displayName));
        
        if (PayeeDisplayName == displayName)
            return;
        
        PayeeDisplayName = displayName;
        IncrementVersion();
        AddDomainEvent(new TransactionUpdatedEvent(Id, "PayeeDisplayName"));
    }
    
    /// <summary>
    /// Links this transaction to a resolved payee.
    /// </summary>
    public void LinkPayee(PayeeId payeeId, string displayName)
    {
        EnsureCanModifyMetadata();
        Guard.NotNull(payeeId, nameof(payeeId));
        Guard.Require(!payeeId.IsEmpty, "Payee ID cannot be empty.");
        Guard.NotNullOrWhiteSpace(displayName, nameof(displayName));
        
        // No equality short-circuit is done here, so relinking the same payee still increments the
        // version and raises an event.
        PayeeId = payeeId;
        PayeeDisplayName = displayName;
        IncrementVersion();
        AddDomainEvent(new TransactionUpdatedEvent(Id, "Payee"));
    }
    
    /// <summary>
    /// Unlinks the payee and resets to original name.
    /// </summary>
    public void UnlinkPayee()
    {
        EnsureCanModifyMetadata();
        
        if (PayeeId == null)
            return;
        
        PayeeId = null;
        // The display name reverts to the name from the original import or entry, dropping any
        // manual edit as well as the linked name.
        PayeeDisplayName = PayeeOriginalName;
        IncrementVersion();
        AddDomainEvent(new TransactionUpdatedEvent(Id, "Payee"));
    }
    
    /// <summary>
    /// Updates the memo/notes.
    /// Allowed for cleared transactions (only metadata change).
    /// </summary>
    public void UpdateMemo(string? memo)
    {
        EnsureCanModifyMetadata();
        
        if (Memo == memo)
            return;
        
        Memo = memo;
        IncrementVersion();
        AddDomainEvent(new TransactionUpdatedEvent(Id, "Memo"));
    }
    
    /// <summary>
    /// Sets the check number.
    /// Allowed for cleared transactions (only metadata change).
    /// </summary>
    public void SetCheckNumber(string? checkNumber)
    {
        EnsureCanModifyMetadata();
        CheckNumber = checkNumber;
        // A non-blank check number forces the Check code. Clearing the number does not restore the
        // previous code.
        if (!string.IsNullOrWhiteSpace(checkNumber))
            TransactionCode = Transactions.TransactionCode.Check;
        IncrementVersion();
    }
    
    /// <summary>
    /// Sets the reference number.
    /// Allowed for cleared transactions (only metadata change).
    /// </summary>
    public void SetReference(string? reference)
    {
        EnsureCanModifyMetadata();
        Reference = reference;
        IncrementVersion();
    }
    
    /// <summary>
    /// Sets the import ID for deduplication.
    /// </summary>
    /// <param name="importId">The import ID used for deduplication.</param>
    /// <param name="importSource">Optional import source identifier.</param>
    public void SetImportId(string importId, string? importSource = null)
    {
        EnsureCanModify();
        
        if (string.IsNullOrWhiteSpace(importId))
            throw new ArgumentException("Import ID cannot be empty.", nameof(importId));
        
        ImportId = importId;
        
        if (!string.IsNullOrWhiteSpace(importSource))
            ImportSource = importSource;
        
        // The first import time is kept when an ID is set again.
        ImportedAt ??= DateTime.UtcNow;
        IncrementVersion();
    }
    
    /// <summary>
    /// Sets the transaction code.
    /// </summary>
    /// <param name="code">The transaction code to set.</param>
    public void SetTransactionCode(TransactionCode code)
    {
        EnsureCanModify();
        
        if (TransactionCode == code)
            return;
        
        TransactionCode = code;
        IncrementVersion();
        AddDomainEvent(new TransactionUpdatedEvent(Id, "TransactionCode"));
    }
    #endregion

    #region Category Methods
    
    /// <summary>
    /// Sets or updates the category for this transaction.
    /// </summary>
    /// <param name="categoryId">The category ID to assign.</param>
    /// <param name="source">How the category was assigned.</param>
    /// <param name="method">The method used for categorization (Manual, Rule, AI, Split).</param>
    /// <param name="confidence">The confidence score (0-1) if applicable.</param>
    /// <exception cref="ArgumentException">Thrown when categoryId is empty.</exception>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be modified.</exception>
    public void Categorize(CategoryId categoryId, CategorySource source = CategorySource.Manual, string? method = null, decimal? confidence = null)
    {
        EnsureCanModifyMetadata();
        Guard.NotNull(categoryId, nameof(categoryId));
        Guard.Require(!categoryId.IsEmpty, "Category ID cannot be empty.");
        // A split transaction carries its categories per split, so a transaction-level category is
        // refused.
        Guard.Require(!IsSplit, "Cannot categorize a split transaction. Categorize splits individually.");
        
        // A no-op only when both the category and the source are unchanged; the same category from
        // a new source still updates it.
        if (CategoryId == categoryId && CategorySource == source)
            return;
        
        var oldCategoryId = CategoryId;
        CategoryId = categoryId;
        CategorySource = source;
        CategoryMethod = method ?? source.ToString();
        // Manual categorization defaults to full confidence, 1.0. Other sources with no score
        // leave CategoryConfidence null.
        CategoryConfidence = confidence ?? (source == CategorySource.Manual ? 1.0m : null);
        // Any pending suggestion is dropped once a category is set, which also makes
        // HasAiSuggestion false.
        ClearAiSuggestion();
        IncrementVersion();
        AddDomainEvent(new TransactionCategorizedEvent(Id, oldCategoryId, categoryId));
    }
    
    /// <summary>
    /// Removes the category from this transaction, resetting to uncategorized state.
    /// </summary>
    /// <param name="source">The source to mark as (defaults to None).</param>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be modified.</exception>
    public void Uncategorize(CategorySource source = CategorySource.None)
    {
        EnsureCanModifyMetadata();
        
        if (CategoryId == null && CategorySource == source)
            return;
        
        var oldCategoryId = CategoryId;
        CategoryId = null;
        // CategoryMethod and CategoryConfidence keep their last values after the category is
        // removed.
        CategorySource = source;
        IncrementVersion();
        AddDomainEvent(new TransactionCategorizedEvent(Id, oldCategoryId, null));
    }
    #endregion

    #region Business Type Methods
    
    /// <summary>
    /// Sets the business type and business ID for this transaction.
    /// </summary>
    /// <param name="businessType">The business type (Personal/Business/Mixed).</param>
    /// <param name="businessId">The business ID (required for Business or Mixed type).</param>
    /// <param name="businessPortion">The business percentage (required for Mixed, 0-100).</param>
    /// <exception cref="ArgumentException">Thrown when validation fails.</exception>
    public void SetBusinessType(BusinessType businessType, BusinessId? businessId = null, decimal? businessPortion = null)
    {
        EnsureCanModifyMetadata();
        
        // Personal is the only type allowed without a business ID. The check only requires the ID
        // to be non-null; it does not check for an empty ID.
        Guard.Require(businessType == Domain.Transactions.BusinessType.Personal || businessId != null, 
            "Business ID is required for business transactions.");
        Guard.Require(businessType != Domain.Transactions.BusinessType.Mixed || businessPortion.HasValue, 
            "Business portion is required for mixed business type.");
        // The range check applies whenever a portion is given, even for types that later drop it,
        // and both 0 and 100 are accepted.
        Guard.Require(!businessPortion.HasValue || businessPortion.Value >= 0 && businessPortion.Value <= 100,
            "Business portion must be between 0 and 100.");
        
        var oldBusinessType = BusinessType;
        BusinessType = businessType;
        // The stored fields are normalized to match the type: Personal drops the ID, and any type
        // other than Mixed drops the portion.
        BusinessId = businessType == Domain.Transactions.BusinessType.Personal ? null : businessId;
        BusinessPortion = businessType == Domain.Transactions.BusinessType.Mixed ? businessPortion : null;
        IncrementVersion();
        
        // The event carries the normalized BusinessId, not the raw argument.
        AddDomainEvent(new TransactionBusinessTypeChangedEvent(Id, oldBusinessType, businessType, BusinessId));
    }
    #endregion

    #region Status Methods
    
    /// <summary>
    /// Marks transaction as cleared.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be cleared.</exception>
    public void Clear()
    {
        // Clear leaves Void, Excluded, Cleared and Reconciled unchanged by throwing for them.
        Guard.Require(Status == TransactionStatus.Pending || Status == TransactionStatus.Downloaded, 
            "Only pending or downloaded transactions can be cleared.");
        
        var oldStatus = Status;
        Status = TransactionStatus.Cleared;
        // The cleared date is taken from the local clock, while ProcessedAt and ImportedAt
        // elsewhere use UTC.
        ClearedDate = DateOnly.FromDateTime(DateTime.Today);
        IncrementVersion();
        AddDomainEvent(new TransactionStatusChangedEvent(Id, oldStatus, TransactionStatus.Cleared));
    }
    
    /// <summary>
    /// Unmarks transaction as cleared.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be uncleared.</exception>
    public void Unclear()
    {
        Guard.Require(Status == TransactionStatus.Cleared, "Only cleared transactions can be uncleared.");
        
        // Unclear always returns to Pending, even if the transaction was Downloaded before it was
        // cleared.
        Status = TransactionStatus.Pending;
        ClearedDate = null;
        IncrementVersion();
        AddDomainEvent(new TransactionStatusChangedEvent(Id, TransactionStatus.Cleared, TransactionStatus.Pending));
    }
    
    /// <summary>
    /// Marks transaction as reconciled (locked).
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be reconciled.</exception>
    public void Reconcile()
    {
        Guard.Require(Status == TransactionStatus.Cleared, "Only cleared transactions can be reconciled.");
        
        // The cleared date stays as set by Clear; reconciling only changes the status.
        Status = TransactionStatus.Reconciled;
        IncrementVersion();
        AddDomainEvent(new TransactionReconciledEvent(Id));
    }

    /// <summary>
    /// Unmarks transaction as reconciled.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be unreconciled.</exception>
    public void Unreconcile()
    {
        Guard.Require(Status == TransactionStatus.Reconciled, "Only reconciled transactions can be unreconciled.");
        
        Status = TransactionStatus.Cleared;
        IncrementVersion();
        AddDomainEvent(new TransactionUnreconciledEvent(Id));
    }
    
    /// <summary>
    /// Forces the transaction status to a specific state.
    /// Use with caution - this bypasses normal status transition validation.
    /// </summary>
    /// <param name="newStatus">The status to force.</param>
    /// <exception cref="InvalidOperationException">Thrown when new status is invalid.</exception>
    public void ForceSetStatus(TransactionStatus newStatus)
    {
        // Void and Excluded have their own methods with their own rules, so this bypass cannot
        // reach them.
        Guard.Require(newStatus != TransactionStatus.Void, "Cannot force-set status to Void. Use Void() instead.");
        Guard.Require(newStatus != TransactionStatus.Excluded, "Cannot force-set status to Excluded. Use MarkAsExcluded() instead.");
        
        var oldStatus = Status;
        
        // No-op if already in target state
        if (oldStatus == newStatus)
            return;
        
        Status = newStatus;
        
        // Update cleared date for cleared status
        if (newStatus == TransactionStatus.Cleared || newStatus == TransactionStatus.Reconciled)
        {
            if (ClearedDate == null)
                ClearedDate = DateOnly.FromDateTime(DateTime.Today);
        }
        else if (newStatus == TransactionStatus.Pending)
        {
            ClearedDate = null;
        }
        
        IncrementVersion();
        AddDomainEvent(new TransactionStatusChangedEvent(Id, oldStatus, newStatus));
    }
    
    /// <summary>
    /// Marks transaction as void.
    /// </summary>
    public void Void()
    {
        // Void is allowed from any other status, including Excluded and Void itself; a repeat call
        // raises another event.
        Guard.Require(Status != TransactionStatus.Reconciled, "Reconciled transactions cannot be voided.");
        
        Status = TransactionStatus.Void;
        IncrementVersion();
        AddDomainEvent(new TransactionVoidedEvent(Id));
    }
    
    /// <summary>
    /// Marks an imported transaction as excluded (matched to another transaction).
    /// Excluded transactions are hidden from the main transaction list.
    /// </summary>
    /// <remarks>
    /// Business rules:
    /// - Only imported transactions can be excluded (manually matched/deduplicated)
    /// - Manual transactions should be deleted, not excluded
    /// </remarks>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be excluded (not imported, reconciled, or already excluded).</exception>
    public void MarkAsExcluded()
    {
        // IsImported counts both file imports and bank-sync downloads.
        Guard.Require(IsImported, "Only imported transactions can be excluded. Manual transactions should be deleted.");
        Guard.Require(Status != TransactionStatus.Reconciled, "Reconciled transactions cannot be excluded.");
        Guard.Require(Status != TransactionStatus.Excluded, "Transaction is already excluded.");
        
        var oldStatus = Status;
        Status = TransactionStatus.Excluded;
        IncrementVersion();
        AddDomainEvent(new TransactionStatusChangedEvent(Id, oldStatus, TransactionStatus.Excluded));
    }
    
    /// <summary>
    /// Restores an excluded transaction back to Pending status.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction is not excluded.</exception>
    public void RestoreFromExclusion()
    {
        Guard.Require(Status == TransactionStatus.Excluded, "Only excluded transactions can be restored.");
        
        Status = TransactionStatus.Pending;
        // ProcessedAt is reset so the restored transaction reads as not yet reviewed.
        ProcessedAt = null;
        IncrementVersion();
        AddDomainEvent(new TransactionStatusChangedEvent(Id, TransactionStatus.Excluded, TransactionStatus.Pending));
    }
    
    /// <summary>
    /// Accepts a downloaded bank transaction as valid.
    /// Transitions from Pending or Downloaded to Cleared status.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction is not in Pending or Downloaded status.</exception>
    public void AcceptDownloadedTransaction()
    {
        Guard.Require(Status == TransactionStatus.Pending || Status == TransactionStatus.Downloaded, 
            $"Only pending transactions can be accepted. Current status: {Status}");
        
        var oldStatus = Status;
        Status = TransactionStatus.Cleared;
        // ProcessedAt is UTC, while ClearedDate is the local calendar date.
        ProcessedAt = DateTime.UtcNow;
        ClearedDate = DateOnly.FromDateTime(DateTime.Today);
        IncrementVersion();
        AddDomainEvent(new TransactionStatusChangedEvent(Id, oldStatus, TransactionStatus.Cleared));
    }
    
    /// <summary>
    /// Marks a downloaded bank transaction as excluded without matching.
    /// Transitions from Pending or Downloaded to Excluded status.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction is not in Pending or Downloaded status.</exception>
    public void ExcludeDownloadedTransaction()
    {
        Guard.Require(Status == TransactionStatus.Pending || Status == TransactionStatus.Downloaded, 
            $"Only pending transactions can be excluded. Use MarkAsExcluded for other transactions.");
        
        var oldStatus = Status;
        Status = TransactionStatus.Excluded;
        ProcessedAt = DateTime.UtcNow;
        IncrementVersion();
        AddDomainEvent(new TransactionStatusChangedEvent(Id, oldStatus, TransactionStatus.Excluded));
    }
    #endregion

    #region Banking Sync Methods
    
    /// <summary>
    /// Sets bank sync information for this transaction.
    /// </summary>
    /// <param name="linkedAccountId">The linked bank account ID.</param>
    /// <param name="externalId">The external transaction ID from the bank.</param>
    /// <param name="plaidCategory">The Plaid category (optional).</param>
    /// <param name="isBankPending">Whether the transaction is pending at the bank.</param>
    /// <exception cref="InvalidOperationException">Thrown when validation fails.</exception>
    public void SetBankSyncInfo(
        LinkedBankAccountId linkedAccountId,
        string externalId,
        string? plaidCategory = null,
        bool isBankPending = false)
    {
        // Bank-sync details can only be attached before the transaction is finalized.
        EnsureCanModify();
        Guard.NotNull(linkedAccountId, nameof(linkedAccountId));
        Guard.NotNullOrWhiteSpace(externalId, nameof(externalId));
        
        LinkedAccountId = linkedAccountId;
        ExternalTransactionId = externalId;
        PlaidCategory = plaidCategory;
        IsBankPending = isBankPending;
        ImportedAt ??= DateTime.UtcNow;
        IncrementVersion();
    }
    
    /// <summary>
    /// Sets the match information for future near duplicate detection.
    /// </summary>
    /// <param name="matchedTo">The transaction ID that this transaction is matched to.</param>
    /// <param name="confidence">The confidence score (0-100) of the match.</param>
    /// <param name="matchType">The type of match (Imported or ManuallyEntered).</param>
    /// <param name="reason">The reason for the confidence score.</param>
    /// <exception cref="InvalidOperationException">Thrown when validation fails.</exception>
    public void SetMatchInfo(
        TransactionId matchedTo,
        int confidence,
        string matchType,
        string reason)
    {
        EnsureCanModify();
        Guard.NotNull(matchedTo, nameof(matchedTo));
        Guard.NotNullOrWhiteSpace(matchType, nameof(matchType));
        
        MatchedToTransactionId = matchedTo;
        // Out-of-range confidence values are clamped rather than rejected. Worked example: 140 is
        // stored as 100, and -5 as 0.
        MatchConfidencePercent = Math.Clamp(confidence, 0, 100);
        MatchType = matchType;
        MatchReason = reason;
        IncrementVersion();
    }

    /// <summary>
    /// Clears the match information.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be modified.</exception>
    public void ClearMatchInfo()
    {
        EnsureCanModify();
        
        MatchedToTransactionId = null;
        MatchConfidencePercent = null;
        MatchType = null;
        MatchReason = null;
        IncrementVersion();
    }
    
    /// <summary>
    /// Updates the bank pending status.
    /// </summary>
    /// <param name="isPending">Whether the transaction is pending at the bank.</param>
    public void UpdateBankPendingStatus(bool isPending)
    {
        // This runs under any status with no guard, so a bank sync can update the pending flag
        // even on a voided or reconciled transaction.
        IsBankPending = isPending;
        IncrementVersion();
    }

    public void UpdatePayee(string newPayeeName)
    {
        EnsureCanModifyMetadata();
        Guard.NotNullOrWhiteSpace(newPayeeName, nameof(newPayeeName));
        
        // Unlike UpdatePayeeDisplayName, this raises no domain event.
        if (PayeeDisplayName == newPayeeName)
            return;
        
        PayeeDisplayName = newPayeeName;
        IncrementVersion();
    }
    #endregion

    #region Tag Methods
    /// <summary>
    /// Adds a tag to this transaction.
    /// Prevents duplicate tags from being added.
    /// </summary>
    /// <param name="tagId">The tag ID to add.</param>
    /// <exception cref="ArgumentNullException">Thrown when tagId is null.</exception>
    /// <exception cref="ArgumentException">Thrown when tagId is empty.</exception>
    /// <exception cref="InvalidOperationException">Thrown when transaction is voided.</exception>
    public void AddTag(TagId tagId)
    {
        EnsureCanModifyMetadata();
        Guard.NotNull(tagId, nameof(tagId));
        Guard.Require(!tagId.IsEmpty, "Tag ID cannot be empty.");
        
        // A tag already present is a no-op, so the list holds each tag only once.
        if (_tags.Contains(tagId))
            return;
        
        _tags.Add(tagId);
        IncrementVersion();
        AddDomainEvent(new TransactionTagAddedEvent(Id, tagId));
    }
    
    /// <summary>
    /// Removes a tag from this transaction.
    /// No-op if the tag is not found.
    /// </summary>
    /// <param name="tagId">The tag ID to remove.</param>
    /// <exception cref="InvalidOperationException">Thrown when transaction is voided.</exception>
    public void RemoveTag(TagId tagId)
    {
        EnsureCanModifyMetadata();
        
        // List.Remove returns false when the tag is absent, so nothing changes and no event is
        // raised.
        if (!_tags.Remove(tagId))
            return;
        
        IncrementVersion();
        AddDomainEvent(new TransactionTagRemovedEvent(Id, tagId));
    }
    #endregion

    #region AI Suggestion Methods
    
    /// <summary>
    /// Sets the AI-suggested category (by ID) for this transaction.
    /// </summary>
    /// <param name="categoryId">The AI-suggested category ID.</param>
    /// <param name="confidenceScore">The AI confidence score (0-1).</param>
    /// <param name="providerName">The AI provider that made the suggestion.</param>
    /// <exception cref="ArgumentNullException">Thrown when categoryId is null.</exception>
    public void SetAiSuggestion(CategoryId categoryId, decimal confidenceScore, string? providerName = null)
    {
        // Suggestions are not status-guarded and do not increment the version.
        Guard.NotNull(categoryId, nameof(categoryId));
        Guard.Require(confidenceScore >= 0 && confidenceScore <= 1, "Confidence score must be between 0 and 1.");
        
        // An ID suggestion and a name suggestion are mutually exclusive; each setter clears the
        // other's fields.
        AiSuggestedCategoryId = categoryId;
        AiSuggestedCategoryName = null;
        AiSuggestedParentCategoryName = null;
        AiConfidenceScore = confidenceScore;
        AiProviderName = providerName;
    }
    
    /// <summary>
    /// Sets the AI-suggested NEW category (by name) that doesn't exist yet.
    /// </summary>
    /// <param name="categoryName">The AI-suggested new category name.</param>
    /// <param name="parentCategoryName">The AI-suggested parent category name.</param>
    /// <param name="confidenceScore">The AI confidence score (0-1).</param>
    /// <param name="providerName">The AI provider that made the suggestion.</param>
    /// <exception cref="ArgumentNullException">Thrown when categoryName is null.</exception>
    public void SetAiSuggestionByName(string categoryName, string? parentCategoryName, decimal confidenceScore, string? providerName = null)
    {
        Guard.NotNullOrWhiteSpace(categoryName, nameof(categoryName));
        Guard.Require(confidenceScore >= 0 && confidenceScore <= 1, "Confidence score must be between 0 and 1.");
        
        AiSuggestedCategoryId = null;
        // The name is lower-cased first so that ToTitleCase also reformats all-caps input; the
        // casing rules come from the current culture.
        AiSuggestedCategoryName = NormalizeCategoryName(categoryName);
        AiSuggestedParentCategoryName = string.IsNullOrWhiteSpace(parentCategoryName) ? null : parentCategoryName.Trim();
        AiConfidenceScore = confidenceScore;
        AiProviderName = providerName;
    }
    
    /// <summary>
    /// Normalizes category name to Title Case format.
    /// </summary>
    /// <param name="name">The category name to normalize.</param>
    /// <returns>The normalized category name in Title Case.</returns>
    private static string NormalizeCategoryName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;
        
        var trimmed = name.Trim();
        var textInfo = System.Globalization.CultureInfo.CurrentCulture.TextInfo;
        return textInfo.ToTitleCase(trimmed.ToLowerInvariant());
    }
    
    /// <summary>
    /// Clears the AI suggestion.
    /// </summary>
    public void ClearAiSuggestion()
    {
        AiSuggestedCategoryId = null;
        AiSuggestedCategoryName = null;
        AiSuggestedParentCategoryName = null;
        AiConfidenceScore = null;
        AiProviderName = null;
    }
    
    /// <summary>
    /// Accepts the AI suggestion and applies it as the current category.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when no AI suggestion exists.</exception>
    public void AcceptAiSuggestion()
    {
        // Only ID suggestions can be accepted; a name-only suggestion fails this check.
        Guard.Require(AiSuggestedCategoryId != null, "No AI suggestion available.");
        // An accepted suggestion is recorded as Manual, so it gets confidence 1.0 and is no longer
        // marked as coming from the AI.
        Categorize(AiSuggestedCategoryId!, CategorySource.Manual);
    }
    #endregion

    #region Vendor Methods
    
    /// <summary>
    /// Links this transaction to a resolved vendor.
    /// </summary>
    /// <param name="vendorId">The vendor ID.</param>
    /// <exception cref="ArgumentNullException">Thrown when vendorId is null.</exception>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be modified.</exception>
    public void SetVendor(VendorId vendorId)
    {
        EnsureCanModifyMetadata();
        Guard.NotNull(vendorId, nameof(vendorId));
        
        if (VendorId == vendorId)
            return;
        
        VendorId = vendorId;
        IncrementVersion();
    }
    
    /// <summary>
    /// Removes vendor linkage and resets to unresolved state.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be modified.</exception>
    public void ClearVendor()
    {
        EnsureCanModifyMetadata();
        
        if (VendorId == null)
            return;

        VendorId = null;
        IncrementVersion();
    }

    #endregion

    #region Amazon Link Methods

    /// <summary>
    /// Links this transaction to an Amazon order for retail intelligence.
    /// Used for transactions that need to be linked to order detail metadata.
    /// </summary>
    /// <param name="amazonOrderId">The Amazon order ID to link.</param>
    /// <param name="displayPayee">Optional display payee name to use.</param>
    /// <exception cref="ArgumentNullException">Thrown when amazonOrderId is null.</exception>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be modified.</exception>
    public void LinkToAmazonOrder(AmazonOrderId amazonOrderId, string? displayPayee = null)
    {
        EnsureCanModifyMetadata();
        Guard.NotNull(amazonOrderId, nameof(amazonOrderId));
        
        if (AmazonOrderId == amazonOrderId)
            return;
        
        AmazonOrderId = amazonOrderId;
        IncrementVersion();
    }

    /// <summary>
    /// Removes Amazon order linkage from this transaction.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be modified.</exception>
    public void ClearAmazonOrderLink()
    {
        EnsureCanModifyMetadata();
        
        if (AmazonOrderId == null)
            return;

        AmazonOrderId = null;
        IncrementVersion();
    }

    /// <summary>
    /// Gets whether this transaction is linked to an Amazon order.
    /// </summary>
    public bool IsAmazonOrder => AmazonOrderId != null;

    #endregion

    #region Investment Methods
    /// <summary>
    /// Sets investment details for buy/sell transactions.
    /// </summary>
    /// <param name="securityId">The security ID.</param>
    /// <param name="action">The investment action (Buy, Sell).</param>
    /// <param name="shares">Number of shares (positive for buy, positive magnitude for sell).</param>
    /// <param name="pricePerShare">Price per share.</param>
    /// <param name="commission">Optional commission/fee.</param>
    public void SetInvestmentDetails(
        SecurityId securityId, 
        Investments.InvestmentAction action,
        decimal shares,
        Money pricePerShare,
        Money? commission = null)
    {
        EnsureCanModify();
        Guard.NotNull(securityId, nameof(securityId));
        Guard.Require(!securityId.IsEmpty, "Security ID cannot be empty.");
        // Shares are stored as a positive magnitude; the action carries the direction.
        Guard.Require(shares > 0, "Shares must be positive.");
        Guard.NotNull(pricePerShare, nameof(pricePerShare));
        Guard.Require(pricePerShare.IsNonNegative, "Price per share cannot be negative.");
        
        if (commission != null)
        {
            Guard.Require(commission.IsNonNegative, "Commission cannot be negative.");
            // The commission must share the transaction's currency; the price per share is not
            // checked against it.
            Guard.Require(commission.Currency == Amount.Currency, "Commission currency must match transaction currency.");
        }
        
        SecurityId = securityId;
        InvestmentAction = action;
        Shares = shares;
        PricePerShare = pricePerShare;
        Commission = commission;
        IncrementVersion();
    }
    
    /// <summary>
    /// Clears investment details from this transaction.
    /// </summary>
    public void ClearInvestmentDetails()
    {
        EnsureCanModify();
        
        // IsInvestmentTransaction needs both a SecurityId and an action, so partly set details are
        // left in place here.
        if (!IsInvestmentTransaction)
            return;
            
        SecurityId = null;
        InvestmentAction = null;
        Shares = null;
        PricePerShare = null;
        Commission = null;
        IncrementVersion();
    }
    
    /// <summary>
    /// Sets dividend details for an investment security on this transaction.
    /// </summary>
    /// <param name="securityId">The security ID.</param>
    public void SetDividendDetails(SecurityId securityId)
    {
        EnsureCanModify();
        Guard.NotNull(securityId, nameof(securityId));
        Guard.Require(!securityId.IsEmpty, "Security ID cannot be empty.");
        
        SecurityId = securityId;
        InvestmentAction = Investments.InvestmentAction.Dividend;
        // Replacing buy or sell details with dividend details drops the share data.
        Shares = null; // Dividends typically don't involve shares
        PricePerShare = null;
        Commission = null;
        TransactionCode = Transactions.TransactionCode.Dividend;
        IncrementVersion();
    }
    
    /// <summary>
    /// Factory method for simple investment Buy transactions.
    /// </summary>
    /// <param name="accountId">The account ID.</param>
    /// <param name="date">Transaction date.</param>
    /// <param name="securityId">Security ID.</param>
    /// <param name="shares">Number of shares.</param>
    /// <param name="pricePerShare">Price per share.</param>
    /// <param name="commission">Optional commission.</param>
    /// <param name="memo">Optional memo.</param>
    /// <returns>A new Investment Buy transaction.</returns>
    public static Transaction CreateBuy(
        AccountId accountId,
        DateOnly date,
        SecurityId securityId,
        decimal shares,
        Money pricePerShare,
        Money? commission = null,
        string? memo = null)
    {
        // Total amount for the transaction (negative because money leaves account)
        var totalAmount = pricePerShare.Multiply(shares);
        // Worked example: 10 shares at 25.00 with a 5.00 commission gives 250.00 + 5.00 = 255.00,
        // recorded as -255.00. The currency of pricePerShare sets the transaction currency, and
        // SetInvestmentDetails then requires the commission to match it.
        if (commission != null)
        {
            totalAmount = totalAmount + commission; // Commission adds to cost
        }
        
        // Zero shares or a zero price makes the total zero, so the constructor's non-zero guard
        // throws before the Shares > 0 check in SetInvestmentDetails is reached.
        var transaction = Create(
            accountId, 
            date, 
            -totalAmount, // Negative = debit/expense
            "Investment Purchase", 
            memo: memo);
            
        transaction.SetInvestmentDetails(
            securityId, 
            Investments.InvestmentAction.Buy, 
            shares, 
            pricePerShare, 
            commission);
            
        return transaction;
    }
    
    /// <summary>
    /// Factory method for simple investment Sell transactions.
    /// </summary>
    /// <param name="accountId">The account ID.</param>
    /// <param name="date">Transaction date.</param>
    /// <param name="securityId">Security ID.</param>
    /// <param name="shares">Number of shares (positive magnitude to sell).</param>
    /// <param name="pricePerShare">Price per share.</param>
    /// <param name="commission">Optional commission (reduces proceeds).</param>
    /// <param name="memo">Optional memo.</param>
    /// <returns>A new Investment Sell transaction.</returns>
    public static Transaction CreateSell(
        AccountId accountId,
        DateOnly date,
        SecurityId securityId,
        decimal shares,
        Money pricePerShare,
        Money? commission = null,
        string? memo = null)
    {
        // Total amount for the transaction (positive because money comes into account)
        var totalAmount = pricePerShare.Multiply(shares);
        // Worked example: 10 shares at 25.00 with a 5.00 commission gives 250.00 - 5.00 = 245.00
        // of proceeds. If the commission equals the gross amount, the total is zero and Create
        // throws.
        if (commission != null)
        {
            // If the commission is larger than the gross proceeds, the amount turns negative, and
            // the constructor then infers Debit rather than Deposit.
            totalAmount = totalAmount - commission; // Commission reduces proceeds
        }
        
        var transaction = Create(
            accountId, 
            date, 
            totalAmount, // Positive = credit/income
            "Investment Sale", 
            memo: memo);
            
        transaction.SetInvestmentDetails(
            securityId, 
            Investments.InvestmentAction.Sell, 
            shares, 
            pricePerShare, 
            commission);
            
        return transaction;
    }
    
    /// <summary>
    /// Factory method for simple dividend transactions.
    /// </summary>
    /// <param name="accountId">The account ID.</param>
    /// <param name="date">Transaction date.</param>
    /// <param name="securityId">Security ID.</param>
    /// <param name="amount">Dividend amount (positive for income).</param>
    /// <param name="memo">Optional memo.</param>
    /// <returns>A new Dividend transaction.</returns>
    public static Transaction CreateDividend(
        AccountId accountId,
        DateOnly date,
        SecurityId securityId,
        Money amount,
        string? memo = null)
    {
        var transaction = Create(
            accountId, 
            date, 
            amount, // Positive = dividend income
            "Dividend", 
            memo: memo);
            
        // The investment fields are assigned directly rather than through SetDividendDetails, so
        // no version increment happens during construction.
        transaction.SecurityId = securityId;
        transaction.InvestmentAction = Investments.InvestmentAction.Dividend;
        transaction.TransactionCode = Transactions.TransactionCode.Dividend;
        
        return transaction;
    }
    
    /// <summary>
    /// Factory method for simple dividend reinvestment transactions (compound dividends).
    /// </summary>
    /// <param name="accountId">The account ID.</param>
    /// <param name="date">Transaction date.</param>
    /// <param name="securityId">Security ID.</param>
    /// <param name="shares">Number of shares received.</param>
    /// <param name="pricePerShare">Price per share at reinvestment.</param>
    /// <param name="memo">Optional memo.</param>
    /// <returns>A new Dividend Reinvest transaction.</returns>
    public static Transaction CreateDividendReinvest(
        AccountId accountId,
        DateOnly date,
        SecurityId securityId,
        decimal shares,
        Money pricePerShare,
        string? memo = null)
    {
        // The transaction amount is zero because it's a non-cash transaction
        var transaction = new Transaction(
            TransactionId.New(),
            accountId,
            date,
            Money.Zero(pricePerShare.Currency),
            "Dividend Reinvest");
            
        transaction.SetInvestmentDetails(
            securityId,
            Investments.InvestmentAction.DividendReinvest,
            shares,
            pricePerShare);
            
        transaction.Memo = memo;
        transaction.TransactionCode = Transactions.TransactionCode.Dividend;
        
        return transaction;
    }
    #endregion

    #region Split Methods
    
    /// <summary>
    /// Converts this transaction to a split transaction.
    /// Clears the single category and validates that remaining splits will sum correctly.
    /// </summary>
    /// <param name="splits">The splits to add to this transaction.</param>
    /// <exception cref="ArgumentException">Thrown when splits don't sum to transaction amount.</exception>
    public void ConvertToSplit(IEnumerable<(Money amount, CategoryId? categoryId, string? memo)> splits)
    {
        EnsureCanModifySplitStructure();
        Guard.Require(!IsSplit, "Transaction is already a split transaction.");
        
        // The input is materialized once so the count check and the loop use the same sequence.
        var splitList = splits.ToList();
        // Fewer than two splits is rejected because RemoveSplit collapses a single remaining split
        // back into an unsplit transaction.
        Guard.Require(splitList.Count >= 2, "Split transactions must have at least 2 splits.");
        
        // Clear category (split transactions use splits for categories)
        CategoryId = null;
        
        var index = 0;
        foreach (var (amount, categoryId, memo) in splitList)
        {
            // Splits are added before the sum is checked. If ValidateSplitsSum throws, the splits
            // already added stay in _splits, and CategoryId has already been cleared.
            var split = TransactionSplit.Create(Id, amount, categoryId, memo, index++);
            _splits.Add(split);
        }
        
        ValidateSplitsSum();
        
        IncrementVersion();
        AddDomainEvent(new TransactionSplitEvent(Id, _splits.Count));
    }
    
    /// <summary>
    /// Adds a new split to this transaction.
    /// </summary>
    /// <param name="amount">The split amount.</param>
    /// <param name="categoryId">The category ID.</param>
    /// <param name="memo">Optional memo.</param>
    /// <returns>The created split.</returns>
    public TransactionSplit AddSplit(Money amount, CategoryId? categoryId = null, string? memo = null)
    {
        EnsureCanModifySplitStructure();
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(amount.Currency == Amount.Currency, "Split currency must match transaction currency.");
        
        // Calculate new total if we add this split
        var currentTotal = _splits.Aggregate(Money.Zero(Amount.Currency), (sum, split) => sum + split.Amount);
        var newTotal = currentTotal + amount;
        
        // Validate we don't exceed transaction amount (use absolute values for magnitude comparison)
        Guard.Require(Math.Abs(newTotal.Amount) <= Math.Abs(Amount.Amount), 
            $"Split total ({newTotal}) cannot exceed transaction amount ({Amount}).");
        
        // If this will be the first split, clear the main category
        if (!IsSplit)
        {
            CategoryId = null;
        }
        
        // The display order is the current count, which stays contiguous because RemoveSplit
        // reindexes after each removal.
        var split = TransactionSplit.Create(Id, amount, categoryId, memo, _splits.Count);
        _splits.Add(split);
        
        IncrementVersion();
        
        return split;
    }
    
    /// <summary>
    /// Removes a split from this transaction.
    /// </summary>
    /// <param name="splitId">The split ID to remove.</param>
    /// <exception cref="ArgumentException">Thrown when split not found.</exception>
    public void RemoveSplit(SplitId splitId)
    {
        EnsureCanModifySplitStructure();
        Guard.Require(IsSplit, "Transaction is not a split transaction.");
        
        var split = _splits.FirstOrDefault(s => s.Id == splitId);
        Guard.Require(split != null, $"Split with ID {splitId} not found.");
        
        // The split is non-null here because the guard above throws when no split matches the ID.
        _splits.Remove(split!);
        
        // Reindex remaining splits
        for (int i = 0; i < _splits.Count; i++)
        {
            _splits[i].SetDisplayOrder(i);
        }
        
        // If only one split remains, convert back to regular transaction
        if (_splits.Count == 1)
        {
            // Move remaining split's category to transaction level
            CategoryId = _splits[0].CategoryId;
            _splits.Clear();
        }
        
        IncrementVersion();
    }
    
    /// <summary>
    /// Clears all splits and converts back to a regular transaction.
    /// </summary>
    public void ClearSplits()
    {
        EnsureCanModifySplitStructure();
        
        if (!IsSplit)
            return;
            
        // The transaction-level CategoryId is not restored here; it was cleared when the
        // transaction was split.
        _splits.Clear();
        IncrementVersion();
        AddDomainEvent(new TransactionUnsplitEvent(Id));
    }
    
    /// <summary>
    /// Updates the category and memo for existing splits without changing amounts.
    /// This preserves split structure and validation.
    /// </summary>
    /// <param name="updates">List of (CategoryId, Memo) tuples corresponding to each split in order.</param>
    /// <exception cref="ArgumentException">Thrown when updates count doesn't match splits count.</exception>
    public void UpdateSplitMetadata(IReadOnlyList<(CategoryId? categoryId, string? memo)> updates)
    {
        EnsureCanModifyMetadata();
        Guard.Require(IsSplit, "Transaction is not a split transaction.");
        Guard.Require(updates.Count == _splits.Count, 
            $"Updates count ({updates.Count}) must match splits count ({_splits.Count}).");
        
        // Updates are matched to splits by position in the list, not by split ID, so the caller's
        // order must follow the split order.
        for (int i = 0; i < _splits.Count; i++)
        {
            // A null categoryId always overwrites the split's category, while a null memo leaves
            // the existing memo as it is.
            _splits[i].SetCategory(updates[i].categoryId);
            if (updates[i].memo != null)
            {
                _splits[i].SetMemo(updates[i].memo);
            }
        }
        
        IncrementVersion();
    }
    
    /// <summary>
    /// Validates that splits sum equals transaction amount.
    /// </summary>
    private void ValidateSplitsSum()
    {
        if (!IsSplit)
            return;
        
        var splitSum = _splits.Aggregate(Money.Zero(Amount.Currency), (sum, split) => sum + split.Amount);
        // Money equality compares against Amount exactly. Worked example: splits of -30.00 and
        // -70.00 pass for an amount of -100.00, but -30.00 and -69.99 throw.
        Guard.Require(splitSum == Amount, $"Splits sum ({splitSum}) must equal transaction amount ({Amount}).");
    }

    #endregion

    #region Transfer Methods
    
    /// <summary>
    /// Links this transaction as part of a transfer.
    /// Transfer transactions must not have a category.
    /// </summary>
    /// <param name="pairedTransactionId">The ID of the paired transfer transaction.</param>
    /// <exception cref="ArgumentNullException">Thrown when pairedTransactionId is null.</exception>
    /// <exception cref="InvalidOperationException">Thrown when transaction cannot be modified.</exception>
    public void LinkAsTransfer(TransactionId pairedTransactionId)
    {
        EnsureCanLinkTransfer();
        Guard.NotNull(pairedTransactionId, nameof(pairedTransactionId));
        Guard.Require(!pairedTransactionId.IsEmpty, "Paired transaction ID cannot be empty.");
        // The ID is only checked against this transaction's own ID; the paired side is not updated
        // here.
        Guard.Require(pairedTransactionId != Id, "Cannot link transaction to itself.");
        
        TransferPairId = pairedTransactionId;
        // Linking forces the Transfer code and clears the category, because a transfer carries no
        // category.
        TransactionCode = Transactions.TransactionCode.Transfer;
        
        // Category exclusivity: Transfers must not have a category
        CategoryId = null;
        CategorySource = CategorySource.None;
        CategoryConfidence = null;
        
        IncrementVersion();
        AddDomainEvent(new TransactionLinkedAsTransferEvent(Id, pairedTransactionId));
    }

    /// <summary>
    /// Normalizes an orphaned Transfer-coded transaction back to Debit/Deposit based on amount sign.
    /// Only applies when the transaction has Transfer code but no TransferPairId (stale state).
    /// </summary>
    public void NormalizeOrphanedTransferCode()
    {
        EnsureCanLinkTransfer();
        // A transaction that still has a pair is left alone, so only orphaned Transfer codes are
        // reset.
        if (TransferPairId is not null)
            return;
        if (TransactionCode != TransactionCode.Transfer)
            return;

        // The sign decides the code: a negative amount becomes Debit, and anything else becomes
        // Deposit.
        TransactionCode = Amount.Amount < 0
            ? global::RenlaRa.Domain.Transactions.TransactionCode.Debit
            : global::RenlaRa.Domain.Transactions.TransactionCode.Deposit;
        IncrementVersion();
    }

    /// <summary>
    /// Removes transfer linkage from this transaction.
    /// </summary>
    public void UnlinkTransfer()
    {
        EnsureCanLinkTransfer();
        
        if (!IsTransfer)
            return;
        
        var pairedId = TransferPairId;
        // Only this side is unlinked; the paired transaction keeps its TransferPairId until it is
        // unlinked itself.
        TransferPairId = null;
        
        // Restore transaction code to debit/deposit based on amount
        TransactionCode = Amount.Amount < 0 ? Transactions.TransactionCode.Debit : Transactions.TransactionCode.Deposit;
        
        IncrementVersion();
        AddDomainEvent(new Events.TransactionUnlinkedFromTransferEvent(Id, pairedId!));
    }
    #endregion

    #region Query Methods & Properties
    
    /// <summary>
    /// Gets whether this is a split transaction.
    /// </summary>
    public bool IsSplit => _splits.Count > 0;
    
    /// <summary>
    /// Gets whether this is a transfer transaction.
    /// </summary>
    public bool IsTransfer => TransferPairId != null;
    
    /// <summary>
    /// Gets whether this transaction has been categorized.
    /// </summary>
    public bool IsCategorized => CategoryId != null || (IsSplit && _splits.All(s => s.CategoryId != null));
    
    /// <summary>
    /// Gets whether this is an imported transaction.
    /// </summary>
    public bool IsImported => ImportId != null || ExternalTransactionId != null;

    /// <summary>
    /// Gets whether this transaction has the Transfer transaction code.
    /// A transfer requires transactions on BOTH accounts with the Transfer code.
    /// </summary>
    public bool HasTransferCode => TransactionCode == Transactions.TransactionCode.Transfer;
    
    /// <summary>
    /// Gets whether this transaction needs review (pending status).
    /// </summary>
    public bool NeedsReview => Status == TransactionStatus.Pending;
    
    /// <summary>
    /// Gets whether this transaction has been User-accepted.
    /// </summary>
    public bool IsAccepted => Status is TransactionStatus.Pending or TransactionStatus.Cleared or TransactionStatus.Reconciled;
    
    /// <summary>
    /// Gets whether this transaction is from bank sync.
    /// </summary>
    public bool IsFromBankSync => LinkedAccountId != null;
    
    /// <summary>
    /// Gets whether splits can be added to this transaction.
    /// </summary>
    public bool CanAddSplits => Status != TransactionStatus.Void && Status != TransactionStatus.Excluded;
    
    /// <summary>
    /// Gets whether transaction is reconciled (locked).
    /// </summary>
    public bool IsReconciled => Status == TransactionStatus.Reconciled;
    
    /// <summary>
    /// Gets whether transaction is voided.
    /// </summary>
    public bool IsVoided => Status == TransactionStatus.Void;
    
    /// <summary>
    /// Gets whether transaction is excluded (matched to another).
    /// </summary>
    public bool IsExcluded => Status == TransactionStatus.Excluded;
    
    /// <summary>
    /// Gets whether transaction can be modified.
    /// </summary>
    public bool CanModify => !Status.IsFinalized();
    
    /// <summary>
    /// Gets whether transaction can be deleted.
    /// </summary>
    public bool CanDelete => !IsReconciled && !IsVoided && !IsExcluded && !IsImported;
    
    /// <summary>
    /// Gets whether transaction is an expense (debit/negative amount).
    /// </summary>
    public bool IsExpense => Amount.IsNegative;
    
    /// <summary>
    /// Gets whether transaction is income (credit/positive amount).
    /// </summary>
    public bool IsIncome => Amount.IsPositive;
    
    /// <summary>
    /// Gets whether transaction has an AI suggestion for the category.
    /// Returns true if EITHER an ID match OR name-only suggestion exists.
    /// </summary>
    public bool HasAiSuggestion => 
        (AiSuggestedCategoryId != null || AiSuggestedCategoryName != null) && 
        CategoryId == null;
    
    /// <summary>
    /// Gets whether the AI suggestion is for a NEW category (not matched to existing).
    /// </summary>
    public bool IsNewCategorySuggestion => 
        AiSuggestedCategoryName != null && AiSuggestedCategoryId == null;
    
    /// <summary>
    /// Gets the absolute amount (always positive).
    /// </summary>
    public Money AbsoluteAmount => Amount.Abs();
    
    /// <summary>
    /// Gets the business amount portion of this transaction.
    /// For Personal transactions: returns 0.
    /// For Business transactions: returns full amount.
    /// For Mixed transactions: returns percentage-based amount.
    /// For split transactions: sums amounts from splits assigned to business categories.
    /// </summary>
    public Money GetBusinessAmount()
    {
        // For a split transaction the per-split business amounts are used; the transaction-level
        // BusinessType and BusinessPortion are ignored.
        if (IsSplit)
        {
            // Sum amounts from splits assigned to business categories
            return _splits.Aggregate(Money.Zero(Amount.Currency), (sum, split) => 
                sum + split.GetBusinessAmount());
        }
        
        // Worked example for Mixed: an amount of -200.00 with BusinessPortion 25 gives
        // PercentageOf(25) on -200.00. A missing portion counts as 0 here.
        return BusinessType switch
        {
            Domain.Transactions.BusinessType.Personal => Money.Zero(Amount.Currency),
            Domain.Transactions.BusinessType.Business => Amount,
            Domain.Transactions.BusinessType.Mixed => Amount.PercentageOf(BusinessPortion.GetValueOrDefault()),
            _ => Money.Zero(Amount.Currency)
        };
    }
    
    /// <summary>
    /// Gets the personal amount portion of this transaction.
    /// For Personal transactions: returns full amount.
    /// For Business transactions: returns 0.
    /// For Mixed transactions: returns percentage-based amount.
    /// For split transactions: sums amounts from splits assigned to personal categories.
    /// </summary>
    public Money GetPersonalAmount()
    {
        if (IsSplit)
        {
            // Sum amounts from splits assigned to personal categories
            return _splits.Aggregate(Money.Zero(Amount.Currency), (sum, split) => 
                sum + split.GetPersonalAmount());
        }
        
        // For Mixed, the personal share is the complement of the business share, 100 - 25 = 75 in
        // the example above. A missing portion defaults to 100, which gives a personal share of 0.
        return BusinessType switch
        {
            Domain.Transactions.BusinessType.Personal => Amount,
            Domain.Transactions.BusinessType.Business => Money.Zero(Amount.Currency),
            Domain.Transactions.BusinessType.Mixed => Amount.PercentageOf(100 - BusinessPortion.GetValueOrDefault(100)),
            _ => Amount
        };
    }
    #endregion

    #region Private Methods
    
    /// <summary>
    /// Throws if transaction cannot be modified (finalized status).
    /// </summary>
    private void EnsureCanModify()
    {
        // The rule for full edits depends on IsFinalized, which decides which statuses lock
        // amount, date and account.
        Guard.Require(!Status.IsFinalized(), 
            $"Cannot modify a finalized transaction. Current status: {Status}");
    }
    
    /// <summary>
    /// Throws if transaction cannot be modified (Voided only - Cleared allows metadata changes).
    /// Use this for non-destructive updates like payee display, memo, tags, categories.
    /// </summary>
    private void EnsureCanModifyMetadata()
    {
        // Only Void blocks metadata changes, so Excluded, Cleared and Reconciled transactions
        // still accept memo, tag and category edits.
        Guard.Require(Status != TransactionStatus.Void, 
            $"Cannot modify a voided transaction. Current status: {Status}");
    }
    
    /// <summary>
    /// Throws if split structure cannot be modified (Void or Excluded).
    /// </summary>
    private void EnsureCanModifySplitStructure()
    {
        // The split structure can still be changed on Cleared and Reconciled transactions. Only
        // Void and Excluded are refused.
        Guard.Require(Status != TransactionStatus.Void, 
            $"Cannot modify splits on a voided transaction. Current status: {Status}");
        Guard.Require(Status != TransactionStatus.Excluded, 
            $"Cannot modify splits on an excluded transaction. Current status: {Status}");
    }
    
    /// <summary>
    /// Throws if transaction cannot be linked as a transfer (Void or Excluded).
    /// </summary>
    private void EnsureCanLinkTransfer()
    {
        Guard.Require(Status != TransactionStatus.Void, 
            $"Cannot modify transfer link on a voided transaction. Current status: {Status}");
        Guard.Require(Status != TransactionStatus.Excluded, 
            $"Cannot modify transfer link on an excluded transaction. Current status: {Status}");
    }
    #endregion

}
