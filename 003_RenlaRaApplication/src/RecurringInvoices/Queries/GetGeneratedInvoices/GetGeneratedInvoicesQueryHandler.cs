namespace RenlaRa.Application.RecurringInvoices.Queries.GetGeneratedInvoices;

using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Mappings;
using RenlaRa.Domain.Invoicing;

/// <summary>
/// Resolves the reminder's generated invoices and maps each with
/// <see cref="RecurringInvoiceMappings.ToGeneratedListItemDto"/>. A listed id whose invoice can
/// no longer be read is skipped rather than failing the list — the reminder still knows the id,
/// but there is nothing left to show.
/// </summary>
public class GetGeneratedInvoicesQueryHandler : IRequestHandler<GetGeneratedInvoicesQuery, IReadOnlyList<GeneratedInvoiceListItemDto>>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly IInvoiceRepository _invoiceRepository;

    public GetGeneratedInvoicesQueryHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        IInvoiceRepository invoiceRepository)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _invoiceRepository = invoiceRepository;
    }

    public async Task<IReadOnlyList<GeneratedInvoiceListItemDto>> Handle(GetGeneratedInvoicesQuery query, CancellationToken cancellationToken)
    {
        // Invoices are then read one by one, one repository call per generated id.
        var recurringInvoice = await _recurringInvoiceRepository.GetByIdWithGeneratedInvoicesAsync(new RecurringInvoiceId(query.RecurringInvoiceId), cancellationToken)
            ?? throw new NotFoundException(nameof(RecurringInvoice), query.RecurringInvoiceId);

        var generatedInvoices = new List<GeneratedInvoiceListItemDto>();
        foreach (var invoiceId in recurringInvoice.GeneratedInvoiceIds)
        {
            // A null here means the invoice can no longer be read; it is left out and the list
            // still succeeds.
            var invoice = await _invoiceRepository.GetByIdAsync(invoiceId, cancellationToken);
            if (invoice is not null)
            {
                generatedInvoices.Add(RecurringInvoiceMappings.ToGeneratedListItemDto(invoice));
            }
        }

        // Sorted after mapping, so the order of GeneratedInvoiceIds does not affect the result;
        // ties on issue date keep the id order.
        return generatedInvoices.OrderByDescending(i => i.IssueDate).ToList();
    }
}
