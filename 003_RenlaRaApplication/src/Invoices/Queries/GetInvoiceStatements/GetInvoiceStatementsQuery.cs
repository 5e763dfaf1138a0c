/*
 * Builds an invoice statement report from optional filters. The handler first picks one repository
 * query, then filters in memory by status, customer and any date bounds the query did not apply,
 * and sorts the result newest first. For the invoices left, it batch-loads customer names and
 * payments and builds one row per invoice, with that invoice's payments in date order. Report
 * totals are summed from the rows. When no invoices remain, it returns zero totals before any
 * customer or payment lookup runs.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceStatements;

/// <summary>
/// Every filter is optional, and with all defaults the handler reads every invoice through
/// GetAllAsync and filters nothing.
/// </summary>
public record GetInvoiceStatementsQuery(
    Guid? CustomerId = null,
    InvoiceStatus? Status = null,
    DateTime? StartDate = null,
    DateTime? EndDate = null,
    string? SearchTerm = null,
    bool IncludeOverdueOnly = false) : IQuery<InvoiceStatementReportDto>;

public class GetInvoiceStatementsQueryHandler : IRequestHandler<GetInvoiceStatementsQuery, InvoiceStatementReportDto>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoicePaymentRepository _paymentRepository;
    private readonly ICustomerRepository _customerRepository;

    public GetInvoiceStatementsQueryHandler(
        IInvoiceRepository invoiceRepository,
        IInvoicePaymentRepository paymentRepository,
        ICustomerRepository customerRepository)
    {
        _invoiceRepository = invoiceRepository;
        _paymentRepository = paymentRepository;
        _customerRepository = customerRepository;
    }

    public async Task<InvoiceStatementReportDto> Handle(GetInvoiceStatementsQuery request, CancellationToken cancellationToken)
    {
        IReadOnlyList<Invoice> invoices;
        // The main repository query is chosen in this priority: overdue-only, then search text,
        // then a full date range, then everything. Overdue results are narrowed by the search text
        // when one is given. Status and customer are always filtered afterwards in memory.
        if (request.IncludeOverdueOnly)
        {
            invoices = await _invoiceRepository.GetOverdueAsync(cancellationToken);
            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // The search runs as a second query and only its IDs are kept, so the overdue list
                // is intersected with the matches; for example, 5 overdue invoices and 3 search
                // hits with 2 in common leave 2 invoices.
                var matchingIds = (await _invoiceRepository.SearchAsync(request.SearchTerm, cancellationToken))
                    .Select(i => i.Id).ToHashSet();
                invoices = invoices.Where(i => matchingIds.Contains(i.Id)).ToList();
            }
        }
        else if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            invoices = await _invoiceRepository.SearchAsync(request.SearchTerm, cancellationToken);
        else if (request.StartDate.HasValue && request.EndDate.HasValue)
            invoices = await _invoiceRepository.GetByDateRangeAsync(
                request.StartDate.Value, request.EndDate.Value, cancellationToken);
        else
            invoices = await _invoiceRepository.GetAllAsync(cancellationToken);

        // The Where filters compose lazily and run once, at the ToList after the sort.
        var filtered = invoices.AsEnumerable();
        if (request.Status.HasValue)
            filtered = filtered.Where(i => i.Status == request.Status.Value);
        if (request.CustomerId.HasValue)
            filtered = filtered.Where(i => i.CustomerId.Value == request.CustomerId.Value);
        // The repository call above honours the date range only when both dates are given and
        // neither overdue-only nor a search term is set; otherwise the range is applied here in memory instead.
        var dateRangeQueried = !request.IncludeOverdueOnly && string.IsNullOrWhiteSpace(request.SearchTerm)
            && request.StartDate.HasValue && request.EndDate.HasValue;
        // Each bound is inclusive and checked on its own, so a request with only StartDate keeps
        // invoices issued on or after that date with no upper limit.
        if (request.StartDate.HasValue && !dateRangeQueried)
            filtered = filtered.Where(i => i.IssueDate >= request.StartDate.Value);
        if (request.EndDate.HasValue && !dateRangeQueried)
            filtered = filtered.Where(i => i.IssueDate <= request.EndDate.Value);

        // The rows keep this newest-first order.
        var filteredInvoices = filtered.OrderByDescending(i => i.IssueDate).ToList();
        // Even the empty report echoes the requested period dates.
        if (filteredInvoices.Count == 0)
        {
            return new InvoiceStatementReportDto
            {
                CustomerName = null,
                PeriodStart = request.StartDate,
                PeriodEnd = request.EndDate,
                TotalInvoiced = 0,
                TotalPaid = 0,
                TotalOutstanding = 0,
                Rows = []
            };
        }

        // The distinct customer IDs are resolved in one batched call. A customer the repository
        // does not return shows as "Unknown" in the rows.
        var customerIds = filteredInvoices.Select(i => i.CustomerId).Distinct().ToList();
        var customers = await _customerRepository.GetByIdsAsync(customerIds, cancellationToken);
        var customerLookup = customers.ToDictionary(c => c.Id, c => c.Name);

        var invoiceIds = filteredInvoices.Select(i => i.Id).ToList();
        // All payments for the listed invoices come back in one call and are grouped by invoice,
        // with each group sorted by payment date, oldest first.
        var paymentsByInvoice = (await _paymentRepository.GetByInvoiceIdsAsync(invoiceIds, cancellationToken))
            .GroupBy(p => p.InvoiceId)
            .ToDictionary(g => g.Key, g => g.OrderBy(p => p.PaymentDate).ToList());

        var rows = new List<InvoiceStatementRowDto>(filteredInvoices.Count);
        foreach (var invoice in filteredInvoices)
        {
            var customerName = customerLookup.TryGetValue(invoice.CustomerId, out var name)
                ? name
                : "Unknown";
            // An invoice with no payment records gets an empty Payments list rather than null.
            var payments = paymentsByInvoice.TryGetValue(invoice.Id, out var p) ? p : new List<InvoicePayment>();

            rows.Add(new InvoiceStatementRowDto
            {
                InvoiceId = invoice.Id.Value,
                InvoiceNumber = invoice.InvoiceNumber,
                CustomerName = customerName,
                IssueDate = invoice.IssueDate,
                DueDate = invoice.DueDate,
                Status = invoice.Status,
                StatusDisplayName = invoice.StatusDisplayName,
                Total = invoice.Total.Amount,
                AmountPaid = invoice.AmountPaid.Amount,
                Balance = invoice.AmountDue.Amount,
                Payments = payments.Select(p => MapPayment(p, invoice, customerName)).ToList()
            });
        }

        // The report carries a customer name only when every row belongs to one customer and that
        // customer was found. Otherwise the name stays null, even though the rows themselves show
        // "Unknown".
        string? reportCustomerName = null;
        var distinctCustomerIds = filteredInvoices.Select(i => i.CustomerId.Value).Distinct().ToList();
        if (distinctCustomerIds.Count == 1 &&
            customerLookup.TryGetValue(new CustomerId(distinctCustomerIds[0]), out var singleName))
        {
            reportCustomerName = singleName;
        }

        // The totals come from each invoice's own Total and AmountPaid, not from the loaded
        // payment records. For example, rows of 100/40 and 50/50 give 150 invoiced, 90 paid and 60
        // outstanding.
        var totalInvoiced = rows.Sum(r => r.Total);
        var totalPaid = rows.Sum(r => r.AmountPaid);
        var totalOutstanding = totalInvoiced - totalPaid;

        return new InvoiceStatementReportDto
        {
            CustomerName = reportCustomerName,
            PeriodStart = request.StartDate,
            PeriodEnd = request.EndDate,
            TotalInvoiced = totalInvoiced,
            TotalPaid = totalPaid,
            TotalOutstanding = totalOutstanding,
            Rows = rows
        };
    }

    /// <summary>
    /// Adds the invoice's number, issue date, customer and resolved name to each payment item. The
    /// deposit account and attachment fields are always set to null, false and 0 here.
    /// </summary>
    private static InvoicePaymentListItemDto MapPayment(
        InvoicePayment payment,
        Invoice invoice,
        string customerName)
    {
        return new InvoicePaymentListItemDto
        {
            PaymentId = payment.Id.Value,
            InvoiceId = invoice.Id.Value,
            InvoiceNumber = invoice.InvoiceNumber,
            InvoiceDate = invoice.IssueDate,
            CustomerId = invoice.CustomerId.Value,
            CustomerName = customerName,
            PaymentDate = payment.PaymentDate,
            Amount = payment.Amount.Amount,
            Method = payment.Method,
            MethodDisplayName = payment.Method.GetDisplayName(),
            ReferenceNumber = payment.ReferenceNumber,
            LinkedTransactionId = payment.LinkedTransactionId?.Value,
            DepositAccountName = null,
            Notes = payment.Notes,
            RecordedAt = payment.RecordedAt,
            HasAttachments = false,
            AttachmentCount = 0
        };
    }
}
