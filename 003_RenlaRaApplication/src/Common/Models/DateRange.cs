/*
 * Immutable span of calendar days in which both ends count. It is built only through static
 * factories that all pass through a private constructor, which rejects an end before the start.
 * The factories based on today read the local machine date through DateTime.Today.
 */
namespace RenlaRa.Application.Common.Models;

public sealed record DateRange
{
    public DateOnly Start { get; }
    public DateOnly End { get; }

    /// <summary>
    /// Both ends count: 1 Mar to 3 Mar has a DayNumber difference of 2, plus 1, giving 3, and a
    /// one-day range gives 1.
    /// </summary>
    public int DayCount => End.DayNumber - Start.DayNumber + 1;

    private DateRange(DateOnly start, DateOnly end)
    {
        if (end < start)
        {
            throw new ArgumentException("End date cannot be before start date.", nameof(end));
        }

        Start = start;
        End = end;
    }

    public static DateRange ThisMonth()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var start = new DateOnly(today.Year, today.Month, 1);
        var end = today;
        return new DateRange(start, end);
    }

    public static DateRange LastMonth()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var firstOfThisMonth = new DateOnly(today.Year, today.Month, 1);
        // One day back from the first of this month is the last day of the previous month, and
        // this works across years too: 1 Jan 2025 gives 31 Dec 2024.
        var lastOfLastMonth = firstOfThisMonth.AddDays(-1);
        var firstOfLastMonth = new DateOnly(lastOfLastMonth.Year, lastOfLastMonth.Month, 1);
        return new DateRange(firstOfLastMonth, lastOfLastMonth);
    }

    public static DateRange ThisYear()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var start = new DateOnly(today.Year, 1, 1);
        var end = today;
        return new DateRange(start, end);
    }

    public static DateRange Custom(DateOnly start, DateOnly end)
    {
        return new DateRange(start, end);
    }

    public static DateRange ForYear(int year)
    {
        var start = new DateOnly(year, 1, 1);
        var end = new DateOnly(year, 12, 31);
        return new DateRange(start, end);
    }

    public static DateRange ForMonth(int year, int month)
    {
        var start = new DateOnly(year, month, 1);
        // The first of the next month minus one day is this month's last day, so ForMonth(2024, 2)
        // gives 1 Feb to 29 Feb. A month outside 1 to 12 throws from the DateOnly constructor.
        var end = start.AddMonths(1).AddDays(-1);
        return new DateRange(start, end);
    }

    public static DateRange LastDays(int days)
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Today counts as one of the days, so LastDays(7) on the 10th starts on the 4th. A days
        // value of zero or less puts the start after today, and the constructor then throws.
        var start = today.AddDays(-(days - 1));
        var end = today;
        return new DateRange(start, end);
    }

    public bool Contains(DateOnly date)
    {
        return date >= Start && date <= End;
    }

    public bool Overlaps(DateRange other)
    {
        // Two ranges that share even a single boundary day count as overlapping.
        return Start <= other.End && End >= other.Start;
    }

    public override string ToString()
    {
        return $"{Start:yyyy-MM-dd} to {End:yyyy-MM-dd}";
    }
}
