using RenlaRa.Application.Common;
using RenlaRa.Application.Reconciliation.DTOs;

namespace RenlaRa.Application.Reconciliation.Queries.GetUnreconciledTransactions;

/// <summary>
/// Query to get unreconciled transactions for reconciliation.
/// </summary>
public record GetUnreconciledTransactionsQuery(
    Guid AccountId,
    DateOnly StatementDate) : IQuery<IReadOnlyList<ReconciliationTransactionDto>>;
