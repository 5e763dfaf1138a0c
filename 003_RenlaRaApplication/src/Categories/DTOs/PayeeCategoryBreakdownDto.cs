/*
 * Reports one category's part in a payee's transactions: its count, its share, and whether it is
 * the most common.
 */
namespace RenlaRa.Application.Categories.DTOs;

public record PayeeCategoryBreakdownDto
{
    public Guid CategoryId { get; init; }
    public string CategoryName { get; init; }
    public string? CategoryIcon { get; init; }
    public int TransactionCount { get; init; }
    public decimal Percentage { get; init; }
    public bool IsMostCommon { get; init; }
}
