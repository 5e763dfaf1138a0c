using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Reconciliation.Queries.CheckDuplicateReconciliation;

/// <summary>
/// Query to check if a completed reconciliation exists for the given account and statement date.
/// </summary>
public record CheckDuplicateReconciliationQuery(
    Guid AccountId,
    DateOnly StatementDate) : IQuery<DuplicateReconciliationResult>;

/// <summary>
/// Result of the duplicate check.
/// </summary>
public record DuplicateReconciliationResult
{
    /// <summary>
    /// Whether a duplicate exists.
    /// </summary>
    public bool IsDuplicate { get; init; }

    /// <summary>
    /// The ID of the existing reconciliation, if duplicate found.
    /// </summary>
    public Guid? ExistingReconciliationId { get; init; }

    /// <summary>
    /// When the existing reconciliation was completed.
    /// </summary>
    public DateTime? CompletedAt { get; init; }
}
