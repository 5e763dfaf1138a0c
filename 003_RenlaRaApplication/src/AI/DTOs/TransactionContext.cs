using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Context for a single transaction to be sent to an AI provider for categorization.
/// Contains all relevant information needed for accurate categorization.
/// </summary>
public record TransactionContext
{
    /// <summary>
    /// The unique identifier of the transaction.
    /// </summary>
    public Guid TransactionId { get; init; }

    /// <summary>
    /// The cleaned/normalized payee name.
    /// </summary>
    public string PayeeName { get; init; } = string.Empty;

    /// <summary>
    /// The original raw payee name before cleaning.
    /// </summary>
    public string? OriginalPayee { get; init; }

    /// <summary>
    /// The transaction amount (absolute value).
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// The transaction date.
    /// </summary>
    public DateTime Date { get; init; }

    /// <summary>
    /// Optional memo or description.
    /// </summary>
    public string? Memo { get; init; }

    /// <summary>
    /// The account type (e.g., "credit_card", "checking", "investment").
    /// </summary>
    public string? AccountType { get; init; }

    /// <summary>
    /// Available categories for the model to choose from.
    /// </summary>
    public IReadOnlyList<CategoryInfo> AvailableCategories { get; init; } = Array.Empty<CategoryInfo>();

    /// <summary>
    /// Historical categorizations for this payee (if available).
    /// </summary>
    public IReadOnlyList<PayeeHistoryItem>? PayeeHistory { get; init; }
}

/// <summary>
/// Information about an available category.
/// </summary>
public record CategoryInfo
{
    /// <summary>
    /// The category ID.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// The category name.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// The full category path (e.g., "Business:Vehicle:Fuel").
    /// </summary>
    public string FullPath { get; init; } = string.Empty;

    /// <summary>
    /// The parent type (Income, Expense, Asset, Liability).
    /// </summary>
    public CategoryType Type { get; init; }

    /// <summary>
    /// How this category is used for tax purposes.
    /// </summary>
    public CategoryUsageType UsageType { get; init; }

    /// <summary>
    /// Optional keywords that indicate this category.
    /// </summary>
    public IReadOnlyList<string>? Keywords { get; init; }
}

/// <summary>
/// A historical record of how a payee was categorized.
/// </summary>
public record PayeeHistoryItem
{
    /// <summary>
    /// The full category path chosen.
    /// </summary>
    public string CategoryPath { get; init; } = string.Empty;

    /// <summary>
    /// The category ID chosen.
    /// </summary>
    public Guid CategoryId { get; init; }

    /// <summary>
    /// The business type of the chosen category.
    /// </summary>
    public BusinessType BusinessType { get; init; }

    /// <summary>
    /// How many times this was chosen for this payee.
    /// </summary>
    public int Count { get; init; }

    /// <summary>
    /// When this was last chosen.
    /// </summary>
    public DateTime LastUsed { get; init; }
}
