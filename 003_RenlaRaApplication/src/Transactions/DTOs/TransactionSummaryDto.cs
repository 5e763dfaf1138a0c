/*
 * Immutable record of aggregate transaction totals and categorized versus uncategorized counts,
 * set only through object initializers.
 */
namespace RenlaRa.Application.Transactions.DTOs;

public record TransactionSummaryDto
{
    public int TotalCount { get; init; }
    public decimal TotalIncome { get; init; }
    public decimal TotalExpenses { get; init; }
    public decimal NetAmount { get; init; }
    public int UncategorizedCount { get; init; }
    public int CategorizedCount { get; init; }
}
