namespace RenlaRa.Application.Scheduling.DTOs;

/// <summary>
/// Summary of upcoming scheduled transactions.
/// </summary>
public record UpcomingScheduledSummaryDto
{
    /// <summary>
    /// Scheduled transactions due today.
    /// </summary>
    public int DueToday { get; init; }

    /// <summary>
    /// Overdue scheduled transactions.
    /// </summary>
    public int Overdue { get; init; }

    /// <summary>
    /// Scheduled transactions due this week.
    /// </summary>
    public int DueThisWeek { get; init; }

    /// <summary>
    /// Total amount due this week.
    /// </summary>
    public decimal AmountDueThisWeek { get; init; }

    /// <summary>
    /// Total expected income this week.
    /// </summary>
    public decimal IncomeExpectedThisWeek { get; init; }

    /// <summary>
    /// Upcoming scheduled transactions.
    /// </summary>
    public IReadOnlyList<ScheduledTransactionDto> UpcomingTransactions { get; init; } = Array.Empty<ScheduledTransactionDto>();
}
