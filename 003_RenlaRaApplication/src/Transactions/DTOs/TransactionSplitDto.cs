/*
 * Holds one split part of a transaction as an init-only record, used as the item type of
 * TransactionListItemDto.Splits; its null! strings stay null unless set.
 */
namespace RenlaRa.Application.Transactions.DTOs;

public record TransactionSplitDto
{
    public Guid Id { get; init; }
    public decimal Amount { get; init; }
    public Guid? CategoryId { get; init; }
    public string CategoryName { get; init; } = null!;
    public string CategoryFullPath { get; init; } = null!;
    public string Memo { get; init; } = null!;
    public string BusinessType { get; init; } = null!;
    public string CategoryType { get; init; } = null!;
    public string CategoryUsageType { get; init; } = null!;
}
