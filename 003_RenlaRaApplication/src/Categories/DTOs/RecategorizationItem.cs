namespace RenlaRa.Application.Categories.DTOs;

/// <summary>
/// A transaction to recategorize paired with its destination category.
/// </summary>
public record RecategorizationItem
{
    /// <summary>
    /// Identifies the transaction to move; the destination category is given by NewCategoryId.
    /// </summary>
    public Guid TransactionId { get; init; }
    public Guid NewCategoryId { get; init; }
}
