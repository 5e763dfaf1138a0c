/*
 * Shapes the result of a transaction search for category reassignment, with the total number of
 * matches kept separate from the list of transactions returned.
 */
namespace RenlaRa.Application.Categories.DTOs;

public record TransactionsForReassignmentDto()
{
    /// <summary>Total number of transactions matching the filter.</summary>
    public int TotalMatchingCount { get; init; }
    /// <summary>The returned transactions.</summary>
    public IReadOnlyList<TransactionForReassignmentDto> Transactions { get; init; } = [];
}

public record TransactionForReassignmentDto
{
    public Guid Id { get; init; }
    public DateOnly Date { get; init; }
    public string PayeeDisplayName { get; init; }
    public decimal Amount { get; init; }
    /// <summary>
    /// Nullable, so a transaction with no category can be shown without a placeholder Id.
    /// </summary>
    public Guid? CurrentCategoryId { get; init; }
    public string? CurrentCategoryName { get; init; }
    public string AccountName { get; init; }
}
