/*
 * Holds dashboard figures: schedule counts by state, monthly recurring revenue, invoices generated
 * so far and how many schedules are due. StatusCounts starts as an empty dictionary, so an unset
 * map reads as empty rather than null.
 */
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.DTOs;

/// <summary>
/// Counts and monthly revenue over all recurring invoice schedules.
/// </summary>
public record RecurringInvoiceSummaryDto
{
    public int TotalSchedules { get; init; }
    public int ActiveCount { get; init; }
    public int PausedCount { get; init; }
    public int CompletedCount { get; init; }
    public decimal MonthlyRecurringRevenue { get; init; }
    public int TotalInvoicesGenerated { get; init; }
    public int DueForGenerationCount { get; init; }
    public IReadOnlyDictionary<RecurringInvoiceStatus, int> StatusCounts { get; init; } = new Dictionary<RecurringInvoiceStatus, int>();
}
