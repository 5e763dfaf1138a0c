/*
 * Builds a month-by-month fee report from settlement lines. Handle resolves the date range, loads
 * settlements, flattens their lines and groups them by posting year and month in date order. Each
 * group goes through BuildMonthlyTrend. The list then goes through CalculateDeltas, which depends
 * on that order, and then through BuildSummary. Months without lines get no entry, so a delta
 * compares against the previous month that has data.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Services;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeTrendsReport;

public class GetFeeTrendsReportQueryHandler : IRequestHandler<GetFeeTrendsReportQuery, FeeTrendsReportDto>
{
    private readonly ISettlementRepository _settlementRepository;

    public GetFeeTrendsReportQueryHandler(ISettlementRepository settlementRepository)
    {
        _settlementRepository = settlementRepository;
    }

    public async Task<FeeTrendsReportDto> Handle(GetFeeTrendsReportQuery request, CancellationToken cancellationToken)
    {
        // Without a start date the range begins on today's day of the month, eleven months back. A
        // run on the 15th starts on the 15th, so the first month can be partial.
        var startDate = request.StartDate ?? DateOnly.FromDateTime(DateTime.Today).AddMonths(-11);
        var endDate = request.EndDate ?? DateOnly.FromDateTime(DateTime.Today);

        // Fetch settlements across the date range
        IEnumerable<Settlement> settlements;
        // An account id limits the load to that account's settlements. Without one, settlements
        // from every account in the range are read.
        if (request.MarketplaceAccountId.HasValue)
        {
            var accountId = new MarketplaceAccountId(request.MarketplaceAccountId.Value);
            settlements = await _settlementRepository.GetByDateRangeAsync(accountId, startDate, endDate, true, cancellationToken);
        }
        else
        {
            settlements = await _settlementRepository.GetAllByDateRangeAsync(startDate, endDate, true, cancellationToken);
        }

        // Flatten lines and group by (Year, Month) based on PostingDate
        var allLines = settlements.SelectMany(s => s.Lines).ToList();

        // Grouping uses each line's own PostingDate, so one settlement can feed several months.
        // Sorting by Year and then Month puts the groups in date order.
        var grouped = allLines
            .GroupBy(l => new { l.PostingDate.Year, l.PostingDate.Month })
            .OrderBy(g => g.Key.Year)
            .ThenBy(g => g.Key.Month)
            .ToList();

        // Calculate per-month metrics
        var months = new List<MonthlyFeeTrendDto>();

        foreach (var monthGroup in grouped)
        {
            var lines = monthGroup.ToList();
            var trend = BuildMonthlyTrend(monthGroup.Key.Year, monthGroup.Key.Month, lines);
            months.Add(trend);
        }

        // Calculate MoM deltas and populate delta fields
        var monthsWithDeltas = CalculateDeltas(months);

        // Build summary
        var summary = BuildSummary(monthsWithDeltas);

        return new FeeTrendsReportDto
        {
            Months = monthsWithDeltas,
            Summary = summary,
            StartDate = startDate,
            EndDate = endDate
        };
    }

    /// <summary>
    /// Sales lines count with their sign, while tax and refund lines count by absolute value. Fee
    /// lines and Advertising-category lines go to FeeClassifier, and its TotalFees is used as
    /// given. Example: sales 1000, fees 150, tax 50 and refunds 20 give a net of 780, a fee share
    /// of 15 and a margin of 78.
    /// </summary>
    internal static MonthlyFeeTrendDto BuildMonthlyTrend(int year, int month, IReadOnlyList<SettlementLine> lines)
    {
        var grossSales = lines.Where(l => l.LineCategory == SettlementLineCategory.Sales).Sum(l => l.Amount.Amount);
        var tax = lines.Where(l => l.LineCategory == SettlementLineCategory.Tax).Sum(l => Math.Abs(l.Amount.Amount));
        var refunds = lines.Where(l => l.LineCategory == SettlementLineCategory.Refund).Sum(l => Math.Abs(l.Amount.Amount));

        var feeLines = lines.Where(l => l.LineCategory == SettlementLineCategory.Fee);
        var reimbursement = lines.Where(l => l.LineCategory == SettlementLineCategory.Advertising);
        var feeBreakdown = FeeClassifier.ClassifyFees(feeLines, reimbursement);

        var totalFees = feeBreakdown.TotalFees;
        var netProfit = grossSales - totalFees - tax - refunds;
        // Both percentages fall back to 0 when gross sales are zero or negative, which avoids
        // dividing by zero.
        var feePctOfGross = grossSales > 0 ? totalFees / grossSales * 100m : 0m;
        var marginPct = grossSales > 0 ? netProfit / grossSales * 100m : 0m;

        var label = new DateOnly(year, month, 1).ToString("MMM yyyy");

        return new MonthlyFeeTrendDto
        {
            Year = year,
            Month = month,
            Label = label,
            GrossSales = grossSales,
            ReferralFees = feeBreakdown.ReferralFees,
            FulfillmentFees = feeBreakdown.FulfillmentFees,
            AdvertisingFees = feeBreakdown.AdvertisingFees,
            StorageFees = feeBreakdown.StorageFees,
            OtherFees = feeBreakdown.OtherFees,
            TotalFees = totalFees,
            FeePercentOfGross = feePctOfGross,
            NetProfit = netProfit,
            MarginPercent = marginPct
        };
    }

    /// <summary>
    /// Returns a new list. Later entries are record copies made with 'with', so the input is left
    /// unchanged, and the first entry keeps its delta fields as set. Example: prior fees 200 and
    /// current fees 250 give a delta of 50 and 25 percent.
    /// </summary>
    internal static IReadOnlyList<MonthlyFeeTrendDto> CalculateDeltas(IReadOnlyList<MonthlyFeeTrendDto> months)
    {
        var result = new List<MonthlyFeeTrendDto>(months.Count);

        for (var i = 0; i < months.Count; i++)
        {
            var current = months[i];
            if (i == 0)
            {
                // First month has no prior-month delta
                result.Add(current);
            }
            else
            {
                var prior = months[i - 1];
                var delta = current.TotalFees - prior.TotalFees;
                // A prior total of zero gives a null percentage instead of a division by zero.
                // FeePercentDelta is a difference in percentage points.
                var deltaPercent = prior.TotalFees != 0 ? delta / prior.TotalFees * 100m : (decimal?)null;
                var feePctDelta = current.FeePercentOfGross - prior.FeePercentOfGross;

                result.Add(current with
                {
                    TotalFeesDelta = delta,
                    TotalFeesDeltaPercent = deltaPercent,
                    FeePercentDelta = feePctDelta
                });
            }
        }

        return result;
    }

    /// <summary>
    /// AvgFeePercent is the plain mean of the monthly percentages, while OverallFeePercent is
    /// weighted by sales. Months of 100 sales with 10 fees and 900 sales with 180 fees give 15 and
    /// 19.
    /// </summary>
    internal static FeeTrendSummaryDto BuildSummary(IReadOnlyList<MonthlyFeeTrendDto> months)
    {
        // Needed because Average throws on an empty sequence and the monthly average divides by
        // the count.
        if (months.Count == 0)
        {
            return new FeeTrendSummaryDto
            {
                AvgMonthlyFees = 0,
                AvgFeePercent = 0,
                TotalFees = 0,
                TotalGrossSales = 0,
                OverallFeePercent = 0,
                MonthCount = 0
            };
        }

        var totalFees = months.Sum(m => m.TotalFees);
        var totalGrossSales = months.Sum(m => m.GrossSales);
        var avgMonthlyFees = totalFees / months.Count;
        var avgFeePercent = months.Average(m => m.FeePercentOfGross);
        var overallFeePercent = totalGrossSales > 0 ? totalFees / totalGrossSales * 100m : 0m;

        return new FeeTrendSummaryDto
        {
            AvgMonthlyFees = avgMonthlyFees,
            AvgFeePercent = avgFeePercent,
            TotalFees = totalFees,
            TotalGrossSales = totalGrossSales,
            OverallFeePercent = overallFeePercent,
            MonthCount = months.Count
        };
    }
}
