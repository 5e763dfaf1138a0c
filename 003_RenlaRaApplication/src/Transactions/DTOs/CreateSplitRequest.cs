using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.DTOs;

/// <summary>
/// Represents a split allocation for a transaction.
/// </summary>
public record CreateSplitRequest
{
    /// <summary>The amount for this split allocation, as a positive part of the transaction's amount.</summary>
    public decimal Amount { get; init; }

    /// <summary>The category identifier for this split.</summary>
    public Guid? CategoryId { get; init; }

    /// <summary>The memo or note for this split.</summary>
    public string? Memo { get; init; }

    /// <summary>The business type for this split.</summary>
    public BusinessType BusinessType { get; init; }

    /// <summary>The business portion percentage (0-100) for mixed-use assets.</summary>
    public decimal? BusinessPortion { get; init; }
}
