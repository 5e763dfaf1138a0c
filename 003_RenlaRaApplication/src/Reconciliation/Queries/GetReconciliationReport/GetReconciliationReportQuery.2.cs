using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Reconciliation.Models;

namespace RenlaRa.Application.Reconciliation.Queries.GetReconciliationReport;

/// <summary>
/// Query to get a reconciliation report.
/// </summary>
public record GetReconciliationReportQuery(Guid ReconciliationId)
    : IQuery<ReconciliationReport?>;
