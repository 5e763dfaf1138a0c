/*
 * Builds the dashboard's invoice widget from three repositories in one pass. It loads all drafts,
 * keeps those created in the last 30 days, and counts and totals them. It then loads recurring
 * schedules due up to 30 days from today, with no lower bound. One customer lookup covers the
 * first five items of each list, and both lists are then mapped to DTOs. Any item whose customer
 * is not found is shown as "Unknown".
 */
using MediatR;
using RenlaRa.Application.Invoices.Queries.GetInvoiceWidgetData;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceWidgetData;

public class GetInvoiceWidgetDataQueryHandler : IRequestHandler<GetInvoiceWidgetDataQuery, InvoiceWidgetDataDto>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly ICustomerRepository _customerRepository;

    public GetInvoiceWidgetDataQueryHandler(
        IInvoiceRepository invoiceRepository,
        IRecurringInvoiceRepository recurringInvoiceRepository,
        ICustomerRepository customerRepository)
    {
        _invoiceRepository = invoiceRepository;
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _customerRepository = customerRepository;
    }

    public async Task<InvoiceWidgetDataDto> Handle(GetInvoiceWidgetDataQuery request, CancellationToken cancellationToken)
    {
        // Get draft invoices
        var drafts = await _invoiceRepository.GetDraftsAsync(cancellationToken);
        // The filter runs in memory after every draft is loaded, so drafts created before this
        // cutoff are left out of the count, the total and the list.
        var cutoffDate = DateTime.UtcNow.AddDays(-30);
        var recentDrafts = drafts.Where(i => i.CreatedAt >= cutoffDate).ToList();
        
        // Count and amount cover every recent draft, not only the five shown. With no recent
        // drafts, both are zero.
        var totalDraftCount = recentDrafts.Count;
        var totalDraftAmount = recentDrafts.Sum(i => i.Total.Amount);
        // No sort is applied here, so which five drafts appear depends on the order GetDraftsAsync
        // returns them in.
        var topDrafts = recentDrafts.Take(5).ToList();

        // Get scheduled invoices due within the next 30 days, including overdue ones
        var today = DateOnly.FromDateTime(DateTime.Today);
        var upcomingCutoff = today.AddDays(30);
        // Using DateOnly.MinValue as the lower bound is what brings in schedules whose generation
        // date has already passed.
        var upcomingSchedules = await _recurringInvoiceRepository.GetDueInRangeAsync(DateOnly.MinValue, upcomingCutoff, cancellationToken);
        var topSchedules = upcomingSchedules.Take(5).ToList();

        // Build customer lookup from both lists
        var customerIds = topDrafts.Select(i => i.CustomerId)
            .Concat(topSchedules.Select(ri => ri.CustomerId))
            .Distinct()
            .ToList();
        // Only ids from the shown items are fetched, so Distinct keeps the lookup at ten ids or
        // fewer.
        var customers = await _customerRepository.GetByIdsAsync(customerIds, cancellationToken);
        // ToDictionary throws if the repository returns the same customer id twice.
        var customerLookup = customers.ToDictionary(c => c.Id, c => c.Name);

        // Map to DTOs
        var draftInvoiceDtos = topDrafts.Select(i => new DraftInvoiceDto
        {
            InvoiceId = i.Id.Value,
            InvoiceNumber = i.InvoiceNumber,
            CustomerName = customerLookup.TryGetValue(i.CustomerId, out var name) ? name : "Unknown",
            Total = i.Total.Amount,
            IssueDate = i.IssueDate
        }).ToList();

        var upcomingScheduleDtos = topSchedules.Select(ri => 
        {
            // Day numbers are subtracted, so a schedule three days overdue gives -3 and one due
            // today gives 0. IsOverdue below is true only when this value is negative.
            var daysUntil = ri.NextGenerationDate.DayNumber - today.DayNumber;
            return new UpcomingScheduledInvoiceDto
            {
                RecurringInvoiceId = ri.Id.Value,
                ScheduleName = ri.Name,
                CustomerName = customerLookup.TryGetValue(ri.CustomerId, out var custName) ? custName : "Unknown",
                NextGenerationDate = ri.NextGenerationDate,
                DaysUntil = daysUntil,
                EstimatedAmount = ri.Total.Amount,
                IsOverdue = ri.NextGenerationDate < today
            };
        }).ToList();

        // Both lists are capped at five, while TotalDraftCount and TotalDraftAmount can reflect
        // more drafts than are listed.
        return new InvoiceWidgetDataDto
        {
            DraftInvoices = draftInvoiceDtos,
            TotalDraftCount = totalDraftCount,
            TotalDraftAmount = totalDraftAmount,
            UpcomingInvoices = upcomingScheduleDtos
        };
    }
}
