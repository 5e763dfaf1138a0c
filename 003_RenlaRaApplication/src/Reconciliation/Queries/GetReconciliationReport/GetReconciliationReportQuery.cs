/*
 * Defines a MediatR request for the report of one reconciliation, identified by id.
 */
using MediatR;
using RenlaRa.Application.Reconciliation.Models;

namespace RenlaRa.Application.Reconciliation.Queries.GetReconciliationReport;

public record GetReconciliationReportQuery(Guid ReconciliationId)
    : IRequest<ReconciliationReport>;
