/*
 * Immutable record of one split part of a transaction, holding its amount, optional category and
 * memo, and display order.
 */
namespace RenlaRa.Application.Banking.DTOs;

public record TransactionSplitDto
{
    public Guid Id { get; init; }
    public Guid? CategoryId { get; init; }
    public string? CategoryName { get; init; }
    public decimal Amount { get; init; }
    public string? Memo { get; init; }
    public int DisplayOrder { get; init; }
    public string? CategoryUsageType { get; init; }
}
