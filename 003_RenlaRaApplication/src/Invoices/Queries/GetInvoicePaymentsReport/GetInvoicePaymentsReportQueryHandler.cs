/*
 * Builds a payments report for a date range. Payments are loaded first and narrowed by method in
 * memory. Their invoices are then fetched to map each payment to an invoice number and a customer,
 * which drives the optional customer filter. The remaining payments yield a total, an average, a
 * per-method breakdown and named per-customer groups. If no payments remain at either check, an
 * all-zero report is returned without further lookups.
 */
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetInvoicePaymentsReport;

public class GetInvoicePaymentsReportQueryHandler(
    IInvoicePaymentRepository paymentRepository,
    IInvoiceRepository invoiceRepository,
    ICustomerRepository customerRepository
) : MediatR.IRequestHandler<GetInvoicePaymentsReportQuery, InvoicePaymentsReportDto>
{
    public async Task<InvoicePaymentsReportDto> Handle(GetInvoicePaymentsReportQuery query, CancellationToken cancellationToken)
    {
        var payments = await paymentRepository.GetByDateRangeAsync(query.StartDate, query.EndDate, cancellationToken);

        // Returning here skips the invoice and customer lookups when the date range holds no
        // payments.
        if (payments.Count == 0)
        {
            return new InvoicePaymentsReportDto
            {
                TotalCount = 0,
                TotalAmount = 0,
                AverageAmount = 0,
                MethodBreakdown = [],
                CustomerGroups = []
            };
        }

        // Filter in memory
        var filtered = query.Method.HasValue
            ? payments.Where(p => p.Method == query.Method.Value).ToList()
            : payments.ToList();

        // Several payments can settle the same invoice, so IDs are de-duplicated before the fetch.
        var invoiceIds = filtered.Select(p => p.InvoiceId).Distinct().ToList();
        var invoices = await invoiceRepository.GetByIdsAsync(invoiceIds, cancellationToken);
        // ToDictionary throws if the repository returns two invoices with the same Id.
        var invoiceLookup = invoices.ToDictionary(
            i => i.Id,
            i => (i.InvoiceNumber, i.CustomerId));

        // Filter by customer if specified
        if (query.CustomerId.HasValue)
        {
            filtered = filtered.Where(p =>
            {
                // A payment whose invoice was not returned, or whose invoice has no customer, is
                // dropped by the customer filter.
                if (invoiceLookup.TryGetValue(p.InvoiceId, out var info))
                    return info.CustomerId?.Value == query.CustomerId.Value;
                return false;
            }).ToList();
        }

        // The method or customer filter may have removed every payment, which again yields the
        // zeroed report.
        if (filtered.Count == 0)
        {
            return new InvoicePaymentsReportDto
            {
                TotalCount = 0,
                TotalAmount = 0,
                AverageAmount = 0,
                MethodBreakdown = [],
                CustomerGroups = []
            };
        }

        // Get customers for lookup
        var customerIds = invoiceLookup.Values
            .Select(v => v.CustomerId)
            .Where(c => c is not null)
            .Distinct()
            .ToList();

        // Customer IDs come from every fetched invoice, including invoices whose payments the
        // customer filter removed. The null-forgiving operator holds because null IDs were
        // filtered out above.
        var customers = await customerRepository.GetByIdsAsync(customerIds!, cancellationToken);
        var customerLookup = customers.ToDictionary(c => c.Id, c => c.Name);

        // Calculate summary
        var totalAmount = filtered.Sum(p => p.Amount.Amount);
        var totalCount = filtered.Count;
        // Count is at least one here, so the guard never yields zero. For example, payments of 40,
        // 60 and 200 give a total of 300 and an average of 100.
        var averageAmount = totalCount > 0 ? totalAmount / totalCount : 0;

        // Method breakdown
        var methodBreakdown = filtered
            .GroupBy(p => p.Method)
            .Select(g => new PaymentMethodBreakdownDto
            {
                MethodName = g.Key.GetDisplayName(),
                Count = g.Count(),
                Amount = g.Sum(p => p.Amount.Amount)
            })
            .OrderByDescending(m => m.Amount)
            .ToList();

        // Customer groups
        var customerGroups = filtered
            .GroupBy(p => invoiceLookup.GetValueOrDefault(p.InvoiceId).CustomerId)
            .Where(g => g.Key is not null)
            .Select(g =>
            {
                // For a missing invoice, GetValueOrDefault returns a default tuple whose
                // CustomerId is null. Such payments still count in the totals and the method
                // breakdown, but the Where above drops them from the customer groups, so Key is
                // non-null here.
                var customerId = g.Key!;
                // Customers the repository did not return are shown as Unknown.
                var customerName = customerLookup.GetValueOrDefault(customerId, "Unknown");
                var payments = g.Select(p =>
                {
                    var linkedInvoice = invoiceLookup.GetValueOrDefault(p.InvoiceId);
                    return new InvoicePaymentListItemDto
                    {
                        PaymentId = p.Id.Value,
                        InvoiceId = p.InvoiceId.Value,
                        InvoiceNumber = linkedInvoice.InvoiceNumber ?? "Unknown",
                        CustomerId = customerId.Value,
                        CustomerName = customerName,
                        PaymentDate = p.PaymentDate,
                        Amount = p.Amount.Amount,
                        Method = p.Method,
                        MethodDisplayName = p.Method.GetDisplayName(),
                        ReferenceNumber = p.ReferenceNumber,
                        LinkedTransactionId = p.LinkedTransactionId?.Value,
                        Notes = p.Notes,
                        RecordedAt = p.RecordedAt
                    };
                }).OrderByDescending(p => p.PaymentDate).ToList();

                // Subtotal sums the group's payments. Groups are sorted by subtotal descending,
                // and payments within a group by date descending.
                return new CustomerPaymentGroupDto
                {
                    CustomerId = customerId.Value,
                    CustomerName = customerName,
                    Subtotal = g.Sum(p => p.Amount.Amount),
                    Payments = payments
                };
            })
            .OrderByDescending(c => c.Subtotal)
            .ToList();

        return new InvoicePaymentsReportDto
        {
            TotalCount = totalCount,
            TotalAmount = totalAmount,
            AverageAmount = averageAmount,
            MethodBreakdown = methodBreakdown,
            CustomerGroups = customerGroups
        };
    }
}
