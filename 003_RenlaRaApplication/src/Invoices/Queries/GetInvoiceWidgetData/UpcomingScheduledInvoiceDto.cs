/*
 * Describes one upcoming run of a recurring invoice schedule, with a readable countdown derived
 * from DaysUntil.
 */
namespace RenlaRa.Application.Invoices.Queries.GetInvoiceWidgetData;

public record UpcomingScheduledInvoiceDto
{
    public Guid RecurringInvoiceId { get; init; }
    public string ScheduleName { get; init; } = string.Empty;
    public string CustomerName { get; init; } = string.Empty;
    public DateOnly NextGenerationDate { get; init; }
    public int DaysUntil { get; init; }
    public decimal EstimatedAmount { get; init; }
    public bool IsOverdue { get; init; }

    /// <summary>
    /// Example: -2 gives "overdue", 0 gives "today", 1 gives "tomorrow", and 5 gives "in 5 days".
    /// </summary>
    public string DaysUntilText => DaysUntil switch
    {
        < 0 => "overdue",
        0 => "today",
        1 => "tomorrow",
        _ => $"in {DaysUntil} days"
    };
}
