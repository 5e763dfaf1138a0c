/*
 * Builds an accounts-receivable aging report as of a given day from every unpaid invoice and all
 * customers. Each invoice gets a days-past-due count and a bucket label. Those counts drive the
 * report-wide bucket totals and a per-customer breakdown. Both repositories are read once up
 * front; all grouping and summing then happens in memory.
 */
using MediatR;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetARAgingReport;

public class GetARAgingReportQueryHandler : IRequestHandler<GetARAgingReportQuery, ARAgingReportDto>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly ICustomerRepository _customerRepository;

    public GetARAgingReportQueryHandler(
        IInvoiceRepository invoiceRepository,
        ICustomerRepository customerRepository)
    {
        _invoiceRepository = invoiceRepository;
        _customerRepository = customerRepository;
    }

    public async Task<ARAgingReportDto> Handle(GetARAgingReportQuery query, CancellationToken cancellationToken)
    {
        // Time of day is dropped, and today's UTC date is used when no date is given, so every
        // invoice is measured against midnight of one day.
        var asOfDate = query.AsOfDate?.Date ?? DateTime.UtcNow.Date;

        var unpaidInvoices = await _invoiceRepository.GetUnpaidAsync(cancellationToken);
        var customers = await _customerRepository.GetAllAsync(cancellationToken);
        // ToDictionary throws if two customers share an Id.
        var customerNames = customers.ToDictionary(c => c.Id, c => c.Name);

        var invoices = new List<ARAgingInvoiceDto>();

        foreach (var invoice in unpaidInvoices)
        {
            // Both dates are truncated, so partial days never count; a due date 33 days before
            // asOfDate gives 33 ("31-60 Days"), and an invoice not yet due gives zero or a
            // negative number.
            var daysPastDue = (asOfDate - invoice.DueDate.Date).Days;
            var bucket = GetAgingBucket(daysPastDue);

            // An invoice whose customer is not in the list leaves customerName null, so it is
            // reported as "Unknown".
            customerNames.TryGetValue(invoice.CustomerId, out var customerName);

            invoices.Add(new ARAgingInvoiceDto
            {
                InvoiceId = invoice.Id.Value,
                InvoiceNumber = invoice.InvoiceNumber,
                CustomerId = invoice.CustomerId.Value,
                CustomerName = customerName ?? "Unknown",
                IssueDate = invoice.IssueDate,
                DueDate = invoice.DueDate,
                Total = invoice.Total.Amount,
                AmountPaid = invoice.AmountPaid.Amount,
                AmountDue = invoice.AmountDue.Amount,
                DaysPastDue = daysPastDue,
                AgingBucket = bucket
            });
        }

        // These ranges repeat the boundaries in GetAgingBucket and the per-customer sums below, so
        // any boundary change must be made in all three places.
        var totalCurrent = invoices.Where(i => i.DaysPastDue <= 0).Sum(i => i.AmountDue);
        var total1To30 = invoices.Where(i => i.DaysPastDue > 0 && i.DaysPastDue <= 30).Sum(i => i.AmountDue);
        var total31To60 = invoices.Where(i => i.DaysPastDue > 30 && i.DaysPastDue <= 60).Sum(i => i.AmountDue);
        var total61To90 = invoices.Where(i => i.DaysPastDue > 60 && i.DaysPastDue <= 90).Sum(i => i.AmountDue);
        var totalOver90 = invoices.Where(i => i.DaysPastDue > 90).Sum(i => i.AmountDue);

        // Grouping on both id and name keeps one row per customer; the rows are ordered by largest
        // outstanding amount first.
        var customerBreakdown = invoices
            .GroupBy(i => new { i.CustomerId, i.CustomerName })
            .Select(g => new ARAgingCustomerDto
            {
                CustomerId = g.Key.CustomerId,
                CustomerName = g.Key.CustomerName,
                Total = g.Sum(i => i.AmountDue),
                Current = g.Where(i => i.DaysPastDue <= 0).Sum(i => i.AmountDue),
                Days1To30 = g.Where(i => i.DaysPastDue > 0 && i.DaysPastDue <= 30).Sum(i => i.AmountDue),
                Days31To60 = g.Where(i => i.DaysPastDue > 30 && i.DaysPastDue <= 60).Sum(i => i.AmountDue),
                Days61To90 = g.Where(i => i.DaysPastDue > 60 && i.DaysPastDue <= 90).Sum(i => i.AmountDue),
                Over90Days = g.Where(i => i.DaysPastDue > 90).Sum(i => i.AmountDue)
            })
            .OrderByDescending(c => c.Total)
            .ToList();

        return new ARAgingReportDto
        {
            AsOfDate = asOfDate,
            TotalOutstanding = invoices.Sum(i => i.AmountDue),
            TotalCurrent = totalCurrent,
            Total1To30Days = total1To30,
            Total31To60Days = total31To60,
            Total61To90Days = total61To90,
            TotalOver90Days = totalOver90,
            CustomerBreakdown = customerBreakdown,
            Invoices = invoices.OrderBy(i => i.DueDate).ToList()
        };
    }

    /// <summary>
    /// Upper bounds are inclusive: 30 days is "1-30 Days" and 31 is "31-60 Days"; anything above 90
    /// is "90+ Days".
    /// </summary>
    private static string GetAgingBucket(int daysPastDue)
    {
        return daysPastDue switch
        {
            <= 0 => "Current",
            <= 30 => "1-30 Days",
            <= 60 => "31-60 Days",
            <= 90 => "61-90 Days",
            _ => "90+ Days"
        };
    }
}
