namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Aggregated context for a group of transactions sharing the same normalized payee.
/// Used for batch categorization to offer categories for any number of transactions.
/// </summary>
public record PayeeGroupContext
{
    /// <summary>
    /// The normalized payee name shared by all transactions in the group.
    /// </summary>
    public required string NormalizedPayee { get; init; }

    /// <summary>
    /// The display payee name (from the first/most common transaction).
    /// </summary>
    public required string DisplayPayee { get; init; }

    /// <summary>
    /// Number of transactions in this group.
    /// </summary>
    public int TransactionCount { get; init; }

    /// <summary>
    /// Average transaction amount.
    /// </summary>
    public decimal AverageAmount { get; init; }

    /// <summary>
    /// Minimum transaction amount.
    /// </summary>
    public decimal MinAmount { get; init; }

    /// <summary>
    /// Maximum transaction amount.
    /// </summary>
    public decimal MaxAmount { get; init; }

    /// <summary>
    /// Date range of transactions: earliest date.
    /// </summary>
    public DateOnly FirstSeen { get; init; }

    /// <summary>
    /// Date range of transactions: latest date.
    /// </summary>
    public DateOnly LastSeen { get; init; }

    /// <summary>
    /// The most common current category (by full path).
    /// </summary>
    public string? CurrentCategoryPath { get; init; }

    /// <summary>
    /// Number of transactions already using the current category.
    /// </summary>
    public int CurrentCategoryCount { get; init; }

    /// <summary>
    /// All transaction IDs in this group.
    /// </summary>
    public required IReadOnlyList<Guid> TransactionIds { get; init; }

    /// <summary>
    /// Representative transaction context for AI consumption.
    /// </summary>
    public required CategorizationContextDto RepresentativeContext { get; init; }

    /// <summary>
    /// Whether this group contains Amazon transactions.
    /// </summary>
    public bool IsAmazonTransaction { get; init; }

    /// <summary>
    /// Whether all transactions in this group have the same current category.
    /// </summary>
    public bool AllShareSameCategory { get; init; }

    /// <summary>
    /// The shared category ID if AllShareSameCategory is true.
    /// </summary>
    public Guid? SharedCategoryId { get; init; }

    /// <summary>
    /// The most common category ID across the group (could be null).
    /// </summary>
    public Guid? MostCommonCategoryId { get; init; }
}
