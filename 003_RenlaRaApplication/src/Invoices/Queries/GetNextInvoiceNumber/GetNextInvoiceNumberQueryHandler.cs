/*
 * Returns the next invoice number for a prefix by passing the query's prefix to the invoice
 * repository, with "INV-" used when the caller gives none. The handler adds no logic of its own.
 */
using MediatR;
using RenlaRa.Application.Invoices.Queries.GetNextInvoiceNumber;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetNextInvoiceNumber;

public class GetNextInvoiceNumberQueryHandler : IRequestHandler<GetNextInvoiceNumberQuery, string>
{
    private readonly IInvoiceRepository _invoiceRepository;

    public GetNextInvoiceNumberQueryHandler(IInvoiceRepository invoiceRepository)
    {
        _invoiceRepository = invoiceRepository;
    }

    public async Task<string> Handle(GetNextInvoiceNumberQuery request, CancellationToken cancellationToken)
    {
        return await _invoiceRepository.GetNextInvoiceNumberAsync(request.Prefix, cancellationToken);
    }
}
