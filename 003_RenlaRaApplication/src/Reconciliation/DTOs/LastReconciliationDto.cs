/*
 * Record pairing the latest reconciliation's id, statement date and balance with the count and
 * balance of unreconciled transactions.
 */
namespace RenlaRa.Application.Reconciliation.DTOs;

public record LastReconciliationDto
{
    /// <summary>
    /// Nullable, unlike the unreconciled count and balance, which default to zero.
    /// </summary>
    public Guid? LastReconciliationId { get; init; }
    public DateOnly? LastStatementDate { get; init; }
    public decimal? LastStatementBalance { get; init; }
    public int UnreconciledTransactionCount { get; init; }
    public decimal UnreconciledBalance { get; init; }
}
