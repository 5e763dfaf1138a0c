/*
 * Immutable request record carrying new transaction values; every property is nullable, so a
 * caller can supply any subset of fields.
 */
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.DTOs;

public record UpdateTransactionRequest
{
    public Guid? AccountId { get; init; }
    public DateOnly? Date { get; init; }
    public decimal? Amount { get; init; }
    public string? Payee { get; init; }
    public Guid? CategoryId { get; init; }
    public string? Memo { get; init; }
    public string? CheckNumber { get; init; }
    public string? Reference { get; init; }
    /// <summary>
    /// Wrapping the domain enum in a nullable lets an absent value be told apart from the enum's
    /// default member.
    /// </summary>
    public BusinessType? BusinessType { get; init; }
    public Guid? BusinessId { get; init; }
    public decimal? BusinessPortion { get; init; }
    public Guid? TransferPairId { get; init; }
    public Guid? TransferAccountId { get; init; }
    public Guid? TransferMatchTransactionId { get; init; }
    public TransactionStatus? Status { get; init; }
    /// <summary>
    /// An empty list and null are distinct values a consumer can tell apart.
    /// </summary>
    public IReadOnlyList<string>? TagNames { get; init; }
}
