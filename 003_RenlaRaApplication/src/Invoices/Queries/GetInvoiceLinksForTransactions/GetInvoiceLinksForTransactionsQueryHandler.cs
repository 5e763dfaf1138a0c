/*
 * Finds the invoice payments linked to a set of transaction ids and returns one
 * TransactionInvoiceLinkDto per payment. Lookups are batched in three steps: payments by linked
 * transaction ids, then the distinct invoices those payments reference, then the distinct
 * customers of those invoices. This keeps the number of repository calls fixed however many ids
 * are passed. The three result sets are then joined in memory through dictionaries keyed by
 * invoice and customer id.
 */
using MediatR;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceLinksForTransactions
{
    public class GetInvoiceLinksForTransactionsQueryHandler
        : IRequestHandler<GetInvoiceLinksForTransactionsQuery, IReadOnlyList<TransactionInvoiceLinkDto>>
    {
        private readonly IInvoicePaymentRepository _paymentRepository;
        private readonly IInvoiceRepository _invoiceRepository;
        private readonly ICustomerRepository _customerRepository;

        public GetInvoiceLinksForTransactionsQueryHandler(
            IInvoicePaymentRepository paymentRepository,
            IInvoiceRepository invoiceRepository,
            ICustomerRepository customerRepository)
        {
            _paymentRepository = paymentRepository;
            _invoiceRepository = invoiceRepository;
            _customerRepository = customerRepository;
        }

        public async Task<IReadOnlyList<TransactionInvoiceLinkDto>> Handle(
            GetInvoiceLinksForTransactionsQuery query,
            CancellationToken cancellationToken)
        {
            // Empty input returns early without calling any repository.
            if (query.TransactionIds.Count == 0) return [];

            var txIds = query.TransactionIds.Select(TransactionId.From).ToList();

            var payments = await _paymentRepository.GetByLinkedTransactionIdsAsync(txIds, cancellationToken);
            // Without linked payments there is nothing to join, so the invoice and customer
            // lookups are skipped.
            if (payments.Count == 0) return [];

            // Fetch invoices
            var invoiceIds = payments.Select(p => p.InvoiceId).Distinct().ToList();
            var invoices = await _invoiceRepository.GetByIdsAsync(invoiceIds, cancellationToken);
            // ToDictionary throws on duplicate keys, so this relies on GetByIdsAsync returning
            // each invoice at most once.
            var invoiceLookup = invoices.ToDictionary(i => i.Id);

            // Fetch customer names
            var customerIds = invoices.Select(i => i.CustomerId).Distinct().ToList();
            // The customer call is skipped when no invoices came back.
            var customers = customerIds.Count > 0
                ? await _customerRepository.GetByIdsAsync(customerIds, cancellationToken)
                : [];
            var customerNameLookup = customers.ToDictionary(c => c.Id, c => c.Name);

            return payments
                .Select(p =>
                {
                    // A payment whose invoice was not found still produces a row, with "Unknown"
                    // as its number and an empty customer name.
                    invoiceLookup.TryGetValue(p.InvoiceId, out var invoice);
                    var customerName = invoice is not null
                        ? customerNameLookup.GetValueOrDefault(invoice.CustomerId, string.Empty)
                        : string.Empty;

                    // Rows are per payment, not per transaction: a transaction split across two
                    // invoices yields two rows with the same TransactionId and different InvoiceId
                    // and LinkedSplitId.
                    return new TransactionInvoiceLinkDto
                    {
                        TransactionId = p.LinkedTransactionId.Value,
                        InvoiceId = p.InvoiceId.Value,
                        InvoiceNumber = invoice?.InvoiceNumber ?? "Unknown",
                        LinkedSplitId = p.LinkedSplitId?.Value,
                        Amount = p.Amount.Amount,
                        CustomerName = customerName,
                    };
                })
                .ToList();
        }
    }
}
