/*
 * Loads one invoice with its line items, then fetches its customer in a second call, and maps both
 * into an InvoiceDto through InvoiceMappings.
 */
using MediatR;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Invoices.Mappings;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceById;

public class GetInvoiceByIdQueryHandler : IRequestHandler<GetInvoiceByIdQuery, InvoiceDto>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly ICustomerRepository _customerRepository;

    public GetInvoiceByIdQueryHandler(IInvoiceRepository invoiceRepository, ICustomerRepository customerRepository)
    {
        _invoiceRepository = invoiceRepository;
        _customerRepository = customerRepository;
    }

    public async Task<InvoiceDto> Handle(GetInvoiceByIdQuery request, CancellationToken cancellationToken)
    {
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(new InvoiceId(request.InvoiceId), cancellationToken);
        // A missing invoice returns null despite the non-nullable return type, so callers must
        // check the result for null.
        if (invoice == null) return null!;

        var customer = await _customerRepository.GetByIdAsync(invoice.CustomerId, cancellationToken);

        // A missing customer does not fail the query: the name falls back to "Unknown" and the
        // email to null.
        return InvoiceMappings.ToDto(invoice, customer?.Name ?? "Unknown", customer?.Email);
    }
}
