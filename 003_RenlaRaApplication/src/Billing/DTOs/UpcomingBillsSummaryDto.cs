/*
 * Record summarising bills as counts and amounts for overdue, this week and this month, plus a
 * list of reminders.
 */
namespace RenlaRa.Application.Billing.DTOs;

public record UpcomingBillsSummaryDto
{
    public int Overdue { get; init; }
    public decimal OverdueAmount { get; init; }

    public int DueThisWeek { get; init; }
    public decimal AmountDueThisWeek { get; init; }

    public int DueThisMonth { get; init; }
    public decimal AmountDueThisMonth { get; init; }

    /// <summary>
    /// Starts as an empty array rather than null when no list is set.
    /// </summary>
    public IReadOnlyList<BillReminderDto> UpcomingBills { get; init; } = Array.Empty<BillReminderDto>();
}
