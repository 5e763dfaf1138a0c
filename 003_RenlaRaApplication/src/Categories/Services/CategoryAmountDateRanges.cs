namespace RenlaRa.Application.Categories.Services;

/// <summary>
/// Pre-computed date boundaries for analytics queries. Everything anchors on a single
/// <see cref="AsOf"/> date so "this month" is the calendar month containing
/// "today" rather than the 30 days preceding it.
/// </summary>
public readonly record struct CategoryAmountDateRanges(
    DateOnly AsOf,
    DateOnly ThisMonthStart,
    DateOnly LastMonthStart,
    DateOnly LastMonthEnd,
    DateOnly ThisQuarterStart,
    DateOnly LastQuarterStart,
    DateOnly LastQuarterEnd,
    DateOnly Last30Start,
    DateOnly Last60Start,
    DateOnly Last90Start,
    DateOnly YtdStart)
{
    /// <summary>
    /// Example: asOf 2024-05-15 gives this month 05-01, last month 04-01 to 04-30, this quarter
    /// 04-01, last quarter 01-01 to 03-31, YTD 01-01.
    /// </summary>
    public static CategoryAmountDateRanges For(DateOnly asOf)
    {
        var thisMonthStart = new DateOnly(asOf.Year, asOf.Month, 1);
        var lastMonthStart = thisMonthStart.AddMonths(-1);
        // The day before this month's start, so it handles 28 to 31 day months and leap years
        // without month-length logic.
        var lastMonthEnd = thisMonthStart.AddDays(-1);

        // Zero-based quarter: months 1-3 give 0, 10-12 give 3, so the start month is 1, 4, 7 or
        // 10.
        var quarterIndex = (asOf.Month - 1) / 3;
        var thisQuarterStart = new DateOnly(asOf.Year, quarterIndex * 3 + 1, 1);
        // AddMonths crosses the year, so January to March gives October of the previous year.
        var lastQuarterStart = thisQuarterStart.AddMonths(-3);
        var lastQuarterEnd = thisQuarterStart.AddDays(-1);

        // The rolling windows include asOf itself, so 29 days back makes a 30-day span.
        return new CategoryAmountDateRanges(
            AsOf: asOf,
            ThisMonthStart: thisMonthStart,
            LastMonthStart: lastMonthStart,
            LastMonthEnd: lastMonthEnd,
            ThisQuarterStart: thisQuarterStart,
            LastQuarterStart: lastQuarterStart,
            LastQuarterEnd: lastQuarterEnd,
            Last30Start: asOf.AddDays(-29),
            Last60Start: asOf.AddDays(-59),
            Last90Start: asOf.AddDays(-89),
            YtdStart: new DateOnly(asOf.Year, 1, 1));
    }
}
