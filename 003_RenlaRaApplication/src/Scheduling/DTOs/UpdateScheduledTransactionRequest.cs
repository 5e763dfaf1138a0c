/*
 * Holds the replacement values for an existing scheduled transaction, which is found by Id. It has
 * no AccountId or StartDate, so this request cannot change either one.
 */
using RenlaRa.Domain.Scheduling;
namespace RenlaRa.Application.Scheduling.DTOs;
public record UpdateScheduledTransactionRequest
{
    public Guid     Id                  { get; init; }
    public string   Payee               { get; init; } = string.Empty;
    public decimal  Amount              { get; init; }
    public Guid?    CategoryId          { get; init; }
    public string?  Memo                { get; init; }
    public bool     IsBusiness          { get; init; }
    public ScheduleFrequency Frequency  { get; init; }
    /// <summary>
    /// Has no initializer, so a request that leaves Interval out carries 0.
    /// </summary>
    public int      Interval            { get; init; }
    public DateOnly? EndDate            { get; init; }
    public int?     EndAfterOccurrences { get; init; }
    public int?     DayOfMonth          { get; init; }
    public DayOfWeek? DayOfWeek         { get; init; }
    public int?     WeekOrdinal         { get; init; }
    public bool     AutoPost            { get; init; }
    public int      DaysInAdvance       { get; init; }
}
