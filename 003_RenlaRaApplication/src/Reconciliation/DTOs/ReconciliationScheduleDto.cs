/*
 * Init-only record of one account's reconciliation schedule: the last statement date, the next due
 * date, the days left, due flags and how many reconciliations are completed.
 */
namespace RenlaRa.Application.Reconciliation.DTOs;

public record ReconciliationScheduleDto
{
    public Guid AccountId { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public DateOnly LastStatementDate { get; init; }
    public DateOnly NextDueDate { get; init; }
    public int DaysUntilDue { get; init; }
    /// <summary>
    /// IsDue, IsOverdue and DaysUntilDue are stored separately, and the record does not compute any
    /// of them from the dates.
    /// </summary>
    public bool IsDue { get; init; }
    public bool IsOverdue { get; init; }
    public int DetectedCycleDay { get; init; }
    public int CompletedCount { get; init; }
}
