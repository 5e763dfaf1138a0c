using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Scheduling.DTOs;

/// <summary>
/// Data transfer object for a scheduled/recurring transaction.
/// </summary>
public record ScheduledTransactionDto
{
    /// <summary>
    /// Unique identifier of the scheduled transaction.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// Account ID the transaction is posted to.
    /// </summary>
    public Guid AccountId { get; init; }

    /// <summary>
    /// Name of the account.
    /// </summary>
    public string AccountName { get; init; } = string.Empty;

    /// <summary>
    /// Last four digits of the account.
    /// </summary>
    public string? AccountLastFour { get; init; }

    /// <summary>
    /// Payee or source description.
    /// </summary>
    public string Payee { get; init; } = string.Empty;

    /// <summary>
    /// Transaction amount (negative for expenses, positive for income).
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// Currency code.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";

    /// <summary>
    /// Category ID (null if uncategorized).
    /// </summary>
    public Guid? CategoryId { get; init; }

    /// <summary>
    /// Category name.
    /// </summary>
    public string? CategoryName { get; init; }

    /// <summary>
    /// Full category path.
    /// </summary>
    public string? CategoryFullPath { get; init; }

    /// <summary>
    /// Transaction memo/notes.
    /// </summary>
    public string? Memo { get; init; }

    /// <summary>
    /// Whether this is a business transaction.
    /// </summary>
    public bool IsBusiness { get; init; }

    /// <summary>
    /// Schedule recurrence frequency.
    /// </summary>
    public ScheduleFrequency Frequency { get; init; }

    /// <summary>
    /// Friendly name for the schedule frequency.
    /// </summary>
    public string FrequencyDisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Recurrence interval.
    /// </summary>
    public int Interval { get; init; }

    /// <summary>
    /// Date the schedule starts.
    /// </summary>
    public DateOnly StartDate { get; init; }

    /// <summary>
    /// Optional end date for the schedule.
    /// </summary>
    public DateOnly? EndDate { get; init; }

    /// <summary>
    /// Optional maximum number of occurrences.
    /// </summary>
    public int? EndAfterOccurrences { get; init; }

    /// <summary>
    /// Day of month for monthly or yearly schedules.
    /// </summary>
    public int? DayOfMonth { get; init; }

    /// <summary>
    /// Day of week for weekly or specific-day monthly schedules.
    /// </summary>
    public DayOfWeek? DayOfWeek { get; init; }

    /// <summary>
    /// Ordinal week for "Nth weekday" scheduling.
    /// </summary>
    public int? WeekOrdinal { get; init; }

    /// <summary>
    /// Next due date for this schedule.
    /// </summary>
    public DateOnly NextDueDate { get; init; }

    /// <summary>
    /// Last date a transaction was generated.
    /// </summary>
    public DateOnly? LastGeneratedDate { get; init; }

    /// <summary>
    /// Whether this schedule is currently active.
    /// </summary>
    public bool IsActive { get; init; }

    /// <summary>
    /// Whether transactions should auto-post.
    /// </summary>
    public bool AutoPost { get; init; }

    /// <summary>
    /// Number of days in advance to materialize.
    /// </summary>
    public int DaysInAdvance { get; init; }

    /// <summary>
    /// Number of transactions generated so far.
    /// </summary>
    public int GeneratedCount { get; init; }

    /// <summary>
    /// Remaining occurrences (null if unlimited).
    /// </summary>
    public int? RemainingOccurrences { get; init; }

    /// <summary>
    /// Whether this is an expense transaction.
    /// </summary>
    public bool IsExpense { get; init; }

    /// <summary>
    /// Whether this schedule is overdue.
    /// </summary>
    public bool IsOverdue { get; init; }

    /// <summary>
    /// Whether this schedule is due today.
    /// </summary>
    public bool IsDueToday { get; init; }

    /// <summary>
    /// Days until the next due date.
    /// </summary>
    public int DaysUntilDue { get; init; }

    /// <summary>
    /// Creation timestamp.
    /// </summary>
    public DateTime CreatedAt { get; init; }

    /// <summary>
    /// Last modification timestamp.
    /// </summary>
    public DateTime ModifiedAt { get; init; }
}
