/*
 * Request for one recurring invoice by its Guid, answered with a detail DTO or null.
 */
using MediatR;
using RenlaRa.Application.RecurringInvoices.DTOs;

namespace RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoiceById;

public record GetRecurringInvoiceByIdQuery(Guid Id) : IRequest<RecurringInvoiceDto?>;
