/*
 * Init-only record summarising one reconciliation by account, statement date and balance, status,
 * completion time and transaction count.
 */
namespace RenlaRa.Application.Reconciliation.DTOs;

public record ReconciliationSummaryDto
{
    public Guid Id { get; init; }
    public Guid AccountId { get; init; }
    /// <summary>
    /// AccountName and Status are non-nullable strings with no initializer, so they stay null
    /// unless set at construction.
    /// </summary>
    public string AccountName { get; init; }
    public DateOnly StatementDate { get; init; }
    public decimal StatementBalance { get; init; }
    public string Status { get; init; }
    public DateTime? CompletedAt { get; init; }
    public int TransactionCount { get; init; }
    public Guid? StatementId { get; init; }
}
