using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Reconciliation;

/// <summary>
/// Repository interface for Reconciliation aggregate
/// </summary>
public interface IReconciliationRepository : IRepository<Reconciliation, ReconciliationId>
{
    /// <summary>
    /// Gets all reconciliations for an account, ordered by statement date descending
    /// </summary>
    Task<IReadOnlyList<Reconciliation>> GetByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the most recent completed reconciliation for an account
    /// </summary>
    Task<Reconciliation?> GetLastCompletedAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the in-progress reconciliation for an account (if any)
    /// </summary>
    Task<Reconciliation?> GetInProgressAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a completed reconciliation by statement date
    /// </summary>
    Task<Reconciliation?> GetCompletedByStatementDateAsync(AccountId accountId, DateOnly statementDate, CancellationToken cancellationToken = default);
}
