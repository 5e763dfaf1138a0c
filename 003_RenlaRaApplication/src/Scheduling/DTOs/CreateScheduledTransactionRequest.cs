/*
 * Holds the input for creating a scheduled transaction: the account, payee, amount, optional
 * category and memo, a recurrence pattern with a start and an optional end, and posting options.
 * Its properties use init accessors, so values are set only when the record is created.
 */
using RenlaRa.Domain.Scheduling;
namespace RenlaRa.Application.Scheduling.DTOs;
public record CreateScheduledTransactionRequest
{
    public Guid     AccountId           { get; init; }
    public string   Payee               { get; init; } = string.Empty;
    public decimal  Amount              { get; init; }
    public Guid?    CategoryId          { get; init; }
    public string?  Memo                { get; init; }
    public bool     IsBusiness          { get; init; }
    public ScheduleFrequency Frequency  { get; init; }
    /// <summary>
    /// Defaults to 1 when the caller leaves it out. The update request gives Interval no default,
    /// so there an unset value is 0.
    /// </summary>
    public int      Interval            { get; init; } = 1;
    public DateOnly StartDate           { get; init; }
    public DateOnly? EndDate            { get; init; }
    public int?     EndAfterOccurrences { get; init; }
    public int?     DayOfMonth          { get; init; }
    public DayOfWeek? DayOfWeek         { get; init; }
    public int?     WeekOrdinal         { get; init; }
    public bool     AutoPost            { get; init; }
    public int      DaysInAdvance       { get; init; }
}
