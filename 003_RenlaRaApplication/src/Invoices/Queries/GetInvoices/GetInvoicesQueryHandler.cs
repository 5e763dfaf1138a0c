/*
 * Lists invoices for a filter request in three stages. First, one repository fetch is chosen from
 * the request's filters. Next, the status, customer and date filters are applied in memory. Then
 * three batched lookups are made for the remaining invoices: customer names, attachment counts and
 * check payments. Each invoice is mapped to a list item that carries those extra values. A flag
 * records when the repository fetch already applied the date range, so that the date filters are
 * not applied a second time.
 */
using MediatR;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Invoices.Mappings;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetInvoices;

public class GetInvoicesQueryHandler : IRequestHandler<GetInvoicesQuery, IReadOnlyList<InvoiceListItemDto>>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly IInvoicePaymentRepository _paymentRepository;

    public GetInvoicesQueryHandler(
        IInvoiceRepository invoiceRepository,
        ICustomerRepository customerRepository,
        IAttachmentRepository attachmentRepository,
        IInvoicePaymentRepository paymentRepository)
    {
        _invoiceRepository = invoiceRepository;
        _customerRepository = customerRepository;
        _attachmentRepository = attachmentRepository;
        _paymentRepository = paymentRepository;
    }

    public async Task<IReadOnlyList<InvoiceListItemDto>> Handle(
        GetInvoicesQuery request,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<Domain.Invoicing.Invoice> invoices;
        // Set only when the repository applied both date bounds, so the in-memory date filters
        // below skip them.
        var fetchedByDateRange = false;

        // The main repository fetch is chosen in priority order: overdue, then search text,
        // then a complete date range, then all invoices. Overdue results are narrowed by the search
        // text when one is given. The remaining filters are applied in memory afterwards.
        if (request.IncludeOverdueOnly)
        {
            invoices = await _invoiceRepository.GetOverdueAsync(cancellationToken);
            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // The overdue list is intersected with the search results by Id, so the overdue
                // list's order is kept.
                var matchingIds = (await _invoiceRepository.SearchAsync(request.SearchTerm, cancellationToken))
                    .Select(i => i.Id).ToHashSet();
                invoices = invoices.Where(i => matchingIds.Contains(i.Id)).ToList();
            }
        }
        else if (!string.IsNullOrWhiteSpace(request.SearchTerm))
        {
            // A search fetch leaves fetchedByDateRange false, so any date bounds are still applied
            // in memory below.
            invoices = await _invoiceRepository.SearchAsync(request.SearchTerm, cancellationToken);
        }
        else if (request.StartDate.HasValue && request.EndDate.HasValue)
        {
            invoices = await _invoiceRepository.GetByDateRangeAsync(
                request.StartDate.Value,
                request.EndDate.Value,
                cancellationToken);
            fetchedByDateRange = true;
        }
        else
        {
            invoices = await _invoiceRepository.GetAllAsync(cancellationToken);
        }

        // Apply additional filters
        var filteredInvoices = invoices.AsEnumerable();

        if (request.Status.HasValue)
            filteredInvoices = filteredInvoices.Where(i => i.Status == request.Status.Value);

        if (request.CustomerId.HasValue)
            filteredInvoices = filteredInvoices.Where(i => i.CustomerId.Value == request.CustomerId.Value);

        // The dates are filtered here when only one bound is given or when another fetch took
        // priority; both bounds are inclusive. Example: StartDate alone with no search goes
        // through GetAllAsync and keeps IssueDate >= StartDate.
        if (request.StartDate.HasValue && !fetchedByDateRange)
            filteredInvoices = filteredInvoices.Where(i => i.IssueDate >= request.StartDate.Value);

        if (request.EndDate.HasValue && !fetchedByDateRange)
            filteredInvoices = filteredInvoices.Where(i => i.IssueDate <= request.EndDate.Value);

        // The filtered list is built once, so the three lookups and the mapping all work on the
        // same set without running the filters again.
        var filteredList = filteredInvoices.ToList();

        // Get customer names
        var customerIds = filteredList.Select(i => i.CustomerId).Distinct().ToList();
        // Names come from one batched call over distinct customer ids; a customer that is not
        // returned is shown as "Unknown" when mapped.
        var customers = await _customerRepository.GetByIdsAsync(customerIds, cancellationToken);
        var customerLookup = customers.ToDictionary(c => c.Id, c => c.Name);

        // Batch attachment counts for all invoices
        var invoiceIds = filteredList.Select(i => i.Id.Value).ToList();
        // An invoice with no entry in the returned counts gets 0 when mapped.
        var attachmentCounts = await _attachmentRepository.GetAttachmentCountsForEntitiesAsync(
            AttachmentEntityType.Invoice, invoiceIds, cancellationToken);

        // Get check-type payments for these invoices to determine check payment status
        var invoiceIdsList = filteredList.Select(i => i.Id).ToList();
        var allPayments = await _paymentRepository.GetByInvoiceIdsAsync(invoiceIdsList, cancellationToken);
        // Only check payments are grouped per invoice, so an invoice with no check payment has no
        // entry and gets a null summary.
        var checkSummaryLookup = allPayments
            .Where(p => p.Method == RenlaRa.Domain.Billing.PaymentMethod.Check)
            .GroupBy(p => p.InvoiceId)
            .ToDictionary(g => g.Key, g => ComputeCheckSummary(g));

        // Map to DTOs
        return filteredList.Select(i => i.ToListItemDto(
            customerLookup.TryGetValue(i.CustomerId, out var name) ? name : "Unknown",
            attachmentCounts.TryGetValue(i.Id.Value, out var count) ? count : 0,
            checkSummaryLookup.GetValueOrDefault(i.Id))).ToList();
    }

    /// <summary>
    /// Example: a single check yields its reference number, and two or more yield "(multiple)". The
    /// groups built above always hold at least one payment, so the 0 case does not arise from that
    /// call.
    /// </summary>
    private static string? ComputeCheckSummary(IEnumerable<InvoicePayment> checkPayments)
    {
        var list = checkPayments.ToList();
        return list.Count switch
        {
            0 => null,
            1 => list[0].ReferenceNumber,
            _ => "(multiple)"
        };
    }
}
