using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Strongly-typed identifier for a TransactionSplit entity.
/// </summary>
public record SplitId : GuidStronglyTypedId
{
    public SplitId(Guid value) : base(value) { }

    public static SplitId New() => new(Guid.NewGuid());

    public new static SplitId Empty => new(Guid.Empty);
    public static SplitId From(Guid value) => new(value);
}

/// <summary>
/// Represents a split portion of a transaction assigned to a category.
/// </summary>
public class TransactionSplit : Entity<SplitId>
{
    public TransactionId TransactionId { get; private set; } = null!;
    public Money Amount { get; private set; } = null!;
    public CategoryId? CategoryId { get; private set; }
    public string? Memo { get; private set; }
    public BusinessType BusinessType { get; private set; }
    public decimal? BusinessPortion { get; private set; } // 0-100 percentage if BusinessType is Mixed
    public int DisplayOrder { get; private set; }

    /// <summary>
    /// Private constructor for EF Core.
    /// </summary>
    private TransactionSplit() { }

    /// <summary>
    /// Creates a new transaction split.
    /// </summary>
    /// <param name="id">The unique identifier for this split.</param>
    /// <param name="transactionId">The parent transaction ID.</param>
    /// <param name="amount">The amount of this split.</param>
    /// <param name="displayOrder">Optional display order.</param>
    public TransactionSplit(SplitId id, TransactionId transactionId, Money amount, int displayOrder = 0) : base(id)
    {
        Guard.NotNull(transactionId, nameof(transactionId));
        Guard.NotNull(amount, nameof(amount));
        // A zero split is rejected here and again in UpdateAmount, so a split always carries a
        // nonzero amount.
        Guard.Require(!amount.IsZero, "Split amount cannot be zero.");

        TransactionId = transactionId;
        Amount = amount;
        DisplayOrder = displayOrder;
        // New splits start as Personal, so the business amount is zero until SetBusinessType is
        // called.
        BusinessType = BusinessType.Personal;
    }

    /// <summary>
    /// Factory method to create a split.
    /// </summary>
    public static TransactionSplit Create(
        TransactionId transactionId,
        Money amount,
        CategoryId? categoryId = null,
        string? memo = null,
        int displayOrder = 0)
    {
        var split = new TransactionSplit(SplitId.New(), transactionId, amount, displayOrder);

        // Category and memo go through the setters, so each one given also refreshes the modified
        // timestamp; a blank or whitespace memo is left null.
        if (categoryId is not null)
            split.SetCategory(categoryId);

        if (!string.IsNullOrWhiteSpace(memo))
            split.SetMemo(memo);

        return split;
    }

    /// <summary>
    /// Sets the category for this split.
    /// </summary>
    public void SetCategory(CategoryId categoryId)
    {
        CategoryId = categoryId;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets the memo for this split.
    /// </summary>
    public void SetMemo(string? memo)
    {
        Memo = memo;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets the business expense designation for this split.
    /// </summary>
    public void SetBusinessType(BusinessType businessType, decimal? businessPortion = null)
    {
        // Mixed needs a portion; for other types a portion is still range-checked but then dropped
        // and stored as null.
        Guard.Require(
            businessType != BusinessType.Mixed || businessPortion.HasValue,
            "Business portion is required for mixed business type.");
        // Both bounds are inclusive: Mixed at 0 counts wholly personal and at 100 wholly business,
        // yet still reports IsBusinessExpense.
        Guard.Require(
            !businessPortion.HasValue || businessPortion.Value >= 0 && businessPortion.Value <= 100,
            "Business portion must be between 0 and 100.");

        BusinessType = businessType;
        // Only Mixed keeps its portion, so BusinessPortion is non-null only when BusinessType is
        // Mixed.
        BusinessPortion = businessType == BusinessType.Mixed ? businessPortion : null;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Updates the split amount (internal to parent transaction validation).
    /// </summary>
    internal void UpdateAmount(Money amount)
    {
        Guard.NotNull(amount, nameof(amount));
        Guard.Require(!amount.IsZero, "Split amount cannot be zero.");

        Amount = amount;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Updates display order (internal).
    /// </summary>
    internal void SetDisplayOrder(int order)
    {
        // Unlike the other setters this leaves the modified timestamp unchanged.
        DisplayOrder = order;
    }

    /// <summary>
    /// Checks if the split has a category assigned.
    /// </summary>
    public bool HasCategory => CategoryId is not null;

    /// <summary>
    /// Checks if this split is marked as a business expense.
    /// </summary>
    public bool IsBusinessExpense => BusinessType != BusinessType.Personal;

    /// <summary>
    /// Gets the effective business amount for this split.
    /// </summary>
    public Money GetBusinessAmount() => BusinessType switch
    {
        BusinessType.Personal => Money.Zero(Amount.Currency),
        BusinessType.Business => Amount,
        BusinessType.Mixed => Amount.PercentageOf(BusinessPortion ?? 0),
        _ => Money.Zero(Amount.Currency)
    };

    /// <summary>
    /// Gets the effective personal amount for this split.
    /// </summary>
    public Money GetPersonalAmount() => BusinessType switch
    {
        BusinessType.Personal => Amount,
        BusinessType.Business => Money.Zero(Amount.Currency),
        BusinessType.Mixed => Amount.PercentageOf(100 - (BusinessPortion ?? 100)),
        _ => Amount
    };
}
