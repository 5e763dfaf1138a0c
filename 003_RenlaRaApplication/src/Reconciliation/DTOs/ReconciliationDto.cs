/*
 * Carries one statement reconciliation as an immutable record. AccountName, CurrencyCode and
 * Status have no initializer, so they stay null unless set at creation.
 */
namespace RenlaRa.Application.Reconciliation.DTOs;

/// <summary>DTO for StatementReconciliation data transfer.</summary>
public record ReconciliationDto
{
    public Guid Id { get; init; }
    public Guid AccountId { get; init; }
    public string AccountName { get; init; }
    public DateOnly StatementDate { get; init; }
    public decimal StatementBalance { get; init; }
    public decimal OpeningBalance { get; init; }
    public string CurrencyCode { get; init; }
    public DateTime StartedAt { get; init; }
    public DateTime? CompletedAt { get; init; }
    public string Status { get; init; }
    public int TransactionCount { get; init; }
    public int AdjustmentCount { get; init; }
    public string? Notes { get; init; }
    public Guid? StatementId { get; init; }
}
