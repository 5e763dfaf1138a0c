using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Represents an investment transaction (buy, sell, dividend, etc.).
/// </summary>
public class InvestmentTransaction : AggregateRoot<InvestmentTransactionId>
{
    /// <summary>
    /// The account this transaction applies to.
    /// </summary>
    public AccountId AccountId { get; private set; } = null!;

    /// <summary>
    /// The security involved (null for cash transactions).
    /// </summary>
    public SecurityId? SecurityId { get; private set; }
    
    /// <summary>
    /// Transaction date.
    /// </summary>
    public DateOnly Date { get; private set; }
    
    /// <summary>
    /// Transaction description/name.
    /// </summary>
    public string Name { get; private set; } = null!;
    
    /// <summary>
    /// Type of transaction.
    /// </summary>
    public InvestmentTransactionType Type { get; private set; }
    
    /// <summary>
    /// Number of shares (positive for buy, negative for sell).
    /// </summary>
    public decimal Quantity { get; private set; }

    /// <summary>
    /// Price per share at time of transaction.
    /// </summary>
    public decimal Price { get; private set; }
    
    /// <summary>
    /// Total transaction amount (in account currency).
    /// </summary>
    public Money Amount { get; private set; } = null!;
    
    /// <summary>
    /// Transaction fees/commissions.
    /// </summary>
    public Money? Fees { get; private set; }

    /// <summary>
    /// External ID from Plaid for deduplication.
    /// </summary>
    public string? ImportId { get; private set; }
    
    /// <summary>
    /// The Plaid account ID this came from.
    /// </summary>
    public string? PlaidAccountId { get; private set; }
    
    /// <summary>
    /// Notes about this transaction.
    /// </summary>
    public string? Notes { get; private set; }

    /// <summary>
    /// Navigation property to security (populated by EF Core).
    /// </summary>
    public Security? Security { get; private set; }

    /// <summary>
    /// Total value of the transaction (quantity × price).
    /// </summary>
    public decimal TotalValue => Math.Abs(Quantity * Price);

    /// <summary>
    /// Net amount after fees (the stored amount already reflects any fees).
    /// </summary>
    public Money NetAmount => Amount;

    /// <summary>
    /// Whether this transaction has a security (buy/sell) or is cash-based.
    /// </summary>
    public bool HasSecurity => SecurityId != null;

    /// <summary>
    /// Whether this is a buy transaction.
    /// </summary>
    public bool IsBuy => Type == InvestmentTransactionType.Buy;

    /// <summary>
    /// Whether this is a sell transaction.
    /// </summary>
    public bool IsSell => Type == InvestmentTransactionType.Sell;

    /// <summary>
    /// Whether this is a cash flow (dividend, interest, contribution, etc.).
    /// </summary>
    public bool IsCashFlow => Type.IsCashFlow();

    /// <summary>
    /// Leaves AccountId, Name and Amount unset; the null-forgiving initialisers assume they will be
    /// populated from storage.
    /// </summary>
    private InvestmentTransaction() { } // EF Core

    /// <summary>
    /// Quantity and Price start at zero; factories set them afterwards through the object
    /// initialiser.
    /// </summary>
    private InvestmentTransaction(
        InvestmentTransactionId id,
        AccountId accountId,
        DateOnly date,
        string name,
        InvestmentTransactionType type,
        Money amount)
        : base(id)
    {
        // Rejects both a null id and the empty id, so a transaction always belongs to a real
        // account.
        Guard.NotNull(accountId, nameof(accountId));
        Guard.Require(!accountId.IsEmpty, "Account ID cannot be empty.");
        // Name is required and stored trimmed, but no maximum length is checked here, unlike
        // UpdateName.
        Guard.NotNullOrWhiteSpace(name, nameof(name));

        AccountId = accountId;
        Date = date;
        Name = name.Trim();
        Type = type;
        Amount = amount;
        Quantity = 0;
        Price = 0;
    }

    #region Factory Methods

    /// <summary>
    /// Creates an investment transaction with all properties.
    /// </summary>
    public static InvestmentTransaction Create(
        AccountId accountId,
        SecurityId? securityId,
        DateOnly date,
        string name,
        InvestmentTransactionType type,
        decimal quantity,
        decimal price,
        Money amount,
        Money? fees = null)
    {
        // Fields set by the object initialiser run after the constructor's guards, so quantity,
        // price and fees are not checked here.
        return new InvestmentTransaction(InvestmentTransactionId.New(), accountId, date, name, type, amount)
        {
            SecurityId = securityId,
            Quantity = quantity,
            Price = price,
            Fees = fees
        };
    }

    /// <summary>
    /// Creates an investment transaction from Plaid with import tracking.
    /// </summary>
    public static InvestmentTransaction CreateFromPlaid(
        string importId,
        AccountId accountId,
        SecurityId? securityId,
        DateOnly date,
        string name,
        InvestmentTransactionType type,
        decimal quantity,
        decimal price,
        Money amount,
        Money? fees = null,
        string? plaidAccountId = null)
    {
        // ImportId must be non-blank because it is what marks a transaction as imported and locks
        // it against full edits.
        Guard.NotNullOrWhiteSpace(importId, nameof(importId));
        
        var transaction = Create(accountId, securityId, date, name, type, quantity, price, amount, fees);
        transaction.ImportId = importId;
        transaction.PlaidAccountId = plaidAccountId;
        
        return transaction;
    }

    /// <summary>
    /// Creates a buy transaction.
    /// </summary>
    public static InvestmentTransaction CreateBuy(
        AccountId accountId,
        SecurityId securityId,
        DateOnly date,
        decimal quantity,
        decimal pricePerShare,
        Money? fees = null,
        string? description = null)
    {
        // Quantity is given positive and price non-negative here; the sign of the stored amount
        // and quantity comes from the transaction kind.
        Guard.Require(quantity > 0, "Buy quantity must be positive.");
        Guard.Require(pricePerShare >= 0, "Price cannot be negative.");
        
        var totalAmount = quantity * pricePerShare;
        var feeAmount = fees?.Amount ?? 0;
        // Currency comes from the fee when one is given, otherwise USD, so a fee-less buy is
        // always recorded in USD.
        var currency = fees?.Currency ?? Currency.USD;
        // Example: 10 shares at 5 with a fee of 1 gives an amount of -51.
        var amount = new Money(-(totalAmount + feeAmount), currency); // Negative for cash outflow
        
        return Create(
            accountId,
            securityId,
            date,
            description ?? "Buy",
            InvestmentTransactionType.Buy,
            quantity, // Positive = adding shares
            pricePerShare,
            amount, // Negative: cash out
            fees);
    }

    /// <summary>
    /// Creates a sell transaction.
    /// </summary>
    public static InvestmentTransaction CreateSell(
        AccountId accountId,
        SecurityId securityId,
        DateOnly date,
        decimal quantity,
        decimal pricePerShare,
        Money? fees = null,
        string? description = null)
    {
        // The caller passes a positive quantity; it is stored negated below.
        Guard.Require(quantity > 0, "Sell quantity must be positive.");
        Guard.Require(pricePerShare >= 0, "Price cannot be negative.");

        var totalAmount = quantity * pricePerShare;
        var feeAmount = fees?.Amount ?? 0;
        var currency = fees?.Currency ?? Currency.USD;
        // Example: 10 shares at 5 with a fee of 1 gives an amount of +49.
        var amount = new Money(totalAmount - feeAmount, currency); // Positive for cash inflow

        return Create(
            accountId,
            securityId,
            date,
            description ?? "Sell",
            InvestmentTransactionType.Sell,
            -quantity, // Negative = removing shares
            pricePerShare,
            amount, // Positive: cash in
            fees);
    }

    /// <summary>
    /// Creates a dividend transaction.
    /// </summary>
    public static InvestmentTransaction CreateDividend(
        AccountId accountId,
        SecurityId securityId,
        DateOnly date,
        Money amount,
        string? description = null)
    {
        // Only the sign is checked; zero is accepted.
        Guard.Require(amount.Amount >= 0, "Dividend amount cannot be negative.");

        return Create(
            accountId,
            securityId,
            date,
            description ?? "Dividend",
            InvestmentTransactionType.Dividend,
            0, // No quantity change
            0, // No price
            amount, // Cash inflow
            null);
    }

    /// <summary>
    /// Creates an interest transaction.
    /// </summary>
    public static InvestmentTransaction CreateInterest(
        AccountId accountId,
        DateOnly date,
        Money amount,
        string? description = null)
    {
        // No sign check is made here, so a negative amount is stored as given.
        return Create(
            accountId,
            null, // No security
            date,
            description ?? "Interest",
            InvestmentTransactionType.Interest,
            0,
            0,
            amount, // Cash inflow
            null);
    }

    /// <summary>
    /// Creates a contribution transaction.
    /// </summary>
    public static InvestmentTransaction CreateContribution(
        AccountId accountId,
        DateOnly date,
        Money amount,
        string? description = null)
    {
        // Contributions likewise keep whatever sign is passed.
        return Create(
            accountId,
            null,
            date,
            description ?? "Contribution",
            InvestmentTransactionType.Contribution,
            0,
            0,
            amount,
            null);
    }

    /// <summary>
    /// Creates a fee transaction.
    /// </summary>
    public static InvestmentTransaction CreateFee(
        AccountId accountId,
        DateOnly date,
        Money amount,
        string? description = null)
    {
        // Fees in investment accounts reduce cash, so amount should be negative
        var expenseAmount = amount.Amount > 0 ? amount.Negate() : amount;
        // Positive amounts are flipped so a fee always reduces cash; zero and negative amounts
        // pass through unchanged.
        return Create(
            accountId,
            null,
            date,
            description ?? "Fee",
            InvestmentTransactionType.Fee,
            0,
            0,
            expenseAmount,
            null);
    }

    #endregion

    #region Commands

    /// <summary>
    /// Updates user-editable fields. Only Notes and Name for imported transactions.
    /// </summary>
    public void UpdateNotes(string? notes)
    {
        // Whitespace-only notes clear the field to null; the version is bumped only on an actual
        // change.
        var trimmedNotes = notes?.Trim();
        
        if (string.IsNullOrWhiteSpace(trimmedNotes))
        {
            trimmedNotes = null;
        }
        else
        {
            // Length is checked after trimming, so surrounding whitespace does not count toward
            // the 2000-character limit.
            Guard.MaxLength(trimmedNotes, 2000, nameof(trimmedNotes));
        }

        if (Notes == trimmedNotes) return;
        
        Notes = trimmedNotes;
        IncrementVersion();
    }

    /// <summary>
    /// Updates the transaction name/description.
    /// </summary>
    public void UpdateName(string name)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        // The 255-character limit is checked before trimming, so padded names can be rejected even
        // when the trimmed text would fit.
        Guard.MaxLength(name, 255, nameof(name));

        var trimmedName = name.Trim();
        
        if (Name == trimmedName) return;
        
        Name = trimmedName;
        IncrementVersion();
    }

    /// <summary>
    /// Updates manual transaction details. Only works for non-imported transactions.
    /// </summary>
    public void Update(
        SecurityId? securityId,
        DateOnly date,
        InvestmentTransactionType type,
        decimal quantity,
        decimal price,
        Money amount,
        Money? fees,
        string? notes)
    {
        // For imported transactions every argument except notes is ignored silently rather than
        // rejected.
        if (ImportId != null)
        {
            // For imported transactions, only allow notes update
            UpdateNotes(notes);
            return;
        }
        
        SecurityId = securityId;
        Date = date;
        Type = type;
        Quantity = quantity;
        Price = price;
        Amount = amount;
        Fees = fees;
        // Unlike UpdateNotes, this path skips the length check and stores blank notes as an empty
        // string instead of null.
        Notes = notes?.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Updates a buy transaction with calculated amount.
    /// </summary>
    public void UpdateBuy(
        SecurityId securityId,
        DateOnly date,
        decimal quantity,
        decimal pricePerShare,
        Money? fees,
        string? notes)
    {
        Guard.Require(quantity > 0, "Buy quantity must be positive.");
        Guard.Require(pricePerShare >= 0, "Price cannot be negative.");

        var totalAmount = quantity * pricePerShare;
        var feeAmount = fees?.Amount ?? 0;
        var currency = fees?.Currency ?? Currency.USD;
        // Same sign and currency rule as CreateBuy; for imported transactions the computed values
        // are discarded by Update.
        var amount = new Money(-(totalAmount + feeAmount), currency);

        Update(securityId, date, InvestmentTransactionType.Buy, quantity, pricePerShare, amount, fees, notes);
    }

    /// <summary>
    /// Updates a sell transaction with calculated amount.
    /// </summary>
    public void UpdateSell(
        SecurityId securityId,
        DateOnly date,
        decimal quantity,
        decimal pricePerShare,
        Money? fees,
        string? notes)
    {
        Guard.Require(quantity > 0, "Sell quantity must be positive.");
        Guard.Require(pricePerShare >= 0, "Price cannot be negative.");

        var totalAmount = quantity * pricePerShare;
        var feeAmount = fees?.Amount ?? 0;
        var currency = fees?.Currency ?? Currency.USD;
        var amount = new Money(totalAmount - feeAmount, currency);

        // Quantity is negated to match CreateSell.
        Update(securityId, date, InvestmentTransactionType.Sell, -quantity, pricePerShare, amount, fees, notes);
    }

    /// <summary>
    /// Updates a dividend transaction.
    /// </summary>
    public void UpdateDividend(
        SecurityId securityId,
        DateOnly date,
        Money amount,
        string? notes)
    {
        Guard.Require(amount.Amount >= 0, "Dividend amount cannot be negative.");

        // Any fees already on the transaction are cleared.
        Update(securityId, date, InvestmentTransactionType.Dividend, 0, 0, amount, null, notes);
    }

    #endregion

    /// <summary>
    /// Determines if this transaction can be fully edited (not imported from Plaid).
    /// </summary>
    public bool CanFullyEdit => ImportId == null;
}
