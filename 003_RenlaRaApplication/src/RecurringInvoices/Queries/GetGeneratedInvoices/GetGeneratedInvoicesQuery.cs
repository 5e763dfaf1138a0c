namespace RenlaRa.Application.RecurringInvoices.Queries.GetGeneratedInvoices;

using MediatR;
using RenlaRa.Application.RecurringInvoices.DTOs;

/// <summary>
/// Lists the invoices a single recurring reminder has generated so far, read through the
/// reminder's generated-invoice ids. Returned newest-first by issue date.
/// </summary>
public record GetGeneratedInvoicesQuery(Guid RecurringInvoiceId)
    : IRequest<IReadOnlyList<GeneratedInvoiceListItemDto>>;
