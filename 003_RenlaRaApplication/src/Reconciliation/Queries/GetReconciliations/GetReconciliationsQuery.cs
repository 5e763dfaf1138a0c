/*
 * Asks for one account's reconciliation summaries; IncludeInProgress defaults to false, so by
 * default only Completed ones are kept.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Reconciliation.DTOs;

namespace RenlaRa.Application.Reconciliation.Queries.GetReconciliations;

public record GetReconciliationsQuery(
    Guid AccountId,
    bool IncludeInProgress = false) : IQuery<IReadOnlyList<ReconciliationSummaryDto>>;
