/*
 * Requests the activity list of one invoice, identified by its raw Guid.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceActivities;

public record GetInvoiceActivitiesQuery(Guid InvoiceId) : IQuery<IReadOnlyList<InvoiceActivityDto>>;
