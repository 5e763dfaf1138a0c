using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Reconciliation.DTOs;

namespace RenlaRa.Application.Reconciliation.Queries.GetReconciliationById;

/// <summary>
/// Query to get a reconciliation by its identifier.
/// </summary>
/// <param name="ReconciliationId">The reconciliation identifier.</param>
public record GetReconciliationByIdQuery(Guid ReconciliationId) : IQuery<ReconciliationDto?>;
