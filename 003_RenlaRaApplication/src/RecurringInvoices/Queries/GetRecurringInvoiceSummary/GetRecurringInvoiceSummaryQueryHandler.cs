/*
 * Builds dashboard totals for recurring invoices. It reads per-status counts from the repository
 * and separately loads every recurring invoice. From the loaded list it derives monthly recurring
 * revenue from active schedules, the sum of generated counts, and how many are due today, and
 * packs everything into one summary DTO.
 */
using MediatR;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoiceSummary;

public class GetRecurringInvoiceSummaryQueryHandler(
    IRecurringInvoiceRepository recurringInvoiceRepository)
    : IRequestHandler<GetRecurringInvoiceSummaryQuery, RecurringInvoiceSummaryDto>
{
    public async Task<RecurringInvoiceSummaryDto> Handle(
        GetRecurringInvoiceSummaryQuery query,
        CancellationToken cancellationToken)
    {
        var statusCounts = await recurringInvoiceRepository.GetStatusCountsAsync(cancellationToken);
        // Today is the server's local date, so DueForGenerationCount depends on the host time
        // zone.
        var today = DateOnly.FromDateTime(DateTime.Today);

        var recurringInvoices = await recurringInvoiceRepository.GetAllAsync(cancellationToken);

        // Statuses absent from the counts map read as zero.
        var activeCount = statusCounts.GetValueOrDefault(RecurringInvoiceStatus.Active, 0);
        var pausedCount = statusCounts.GetValueOrDefault(RecurringInvoiceStatus.Paused, 0);
        var completedCount = statusCounts.GetValueOrDefault(RecurringInvoiceStatus.Completed, 0);

        // Calculate MRR for active invoices (normalized to monthly)
        var mrr = recurringInvoices
            .Where(ri => ri.IsActive)
            .Sum(ri => CalculateMonthlyEquivalent(ri));

        // Calculate total invoices generated from all recurring invoices
        var totalInvoicesGenerated = recurringInvoices.Sum(ri => ri.GeneratedCount);

        // Count invoices due for generation
        var dueForGenerationCount = recurringInvoices
            .Count(ri => ri.ShouldGenerateOn(today));

        // TotalSchedules counts the loaded list, while the per-status figures come from the
        // separate count query.
        return new RecurringInvoiceSummaryDto
        {
            TotalSchedules = recurringInvoices.Count,
            ActiveCount = activeCount,
            PausedCount = pausedCount,
            CompletedCount = completedCount,
            MonthlyRecurringRevenue = mrr,
            TotalInvoicesGenerated = totalInvoicesGenerated,
            DueForGenerationCount = dueForGenerationCount,
            StatusCounts = statusCounts.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)
        };
    }

    /// <summary>
    /// Scales one schedule's total to a per-month figure using fixed factors: daily totals times 30
    /// and weekly totals times 4.33, each divided by the interval; bi-weekly totals times 2.17;
    /// monthly, quarterly and annual totals divided by 1, 3 or 12 times the interval. Example: a
    /// quarterly total of 300 with interval 2 gives 300 / 6 = 50, and a weekly total of 100 with
    /// interval 1 gives 433. Frequencies not listed count at their full amount.
    /// </summary>
    private static decimal CalculateMonthlyEquivalent(RecurringInvoice ri)
    {
        var amount = ri.Total.Amount;
        return ri.Frequency switch
        {
            Domain.Scheduling.ScheduleFrequency.Daily => amount * 30 / ri.Interval,
            Domain.Scheduling.ScheduleFrequency.Weekly => amount * 4.33m / ri.Interval,
            Domain.Scheduling.ScheduleFrequency.BiWeekly => amount * 2.17m,
            Domain.Scheduling.ScheduleFrequency.Monthly => amount / ri.Interval,
            Domain.Scheduling.ScheduleFrequency.Quarterly => amount / (3 * ri.Interval),
            Domain.Scheduling.ScheduleFrequency.Annually => amount / (12 * ri.Interval),
            _ => amount
        };
    }
}
