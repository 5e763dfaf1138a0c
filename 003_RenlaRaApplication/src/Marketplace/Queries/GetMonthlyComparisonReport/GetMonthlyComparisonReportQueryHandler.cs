/*
 * Builds a month-by-month profit report from settlement lines over a date range, for one
 * marketplace account or for all of them. Lines are grouped by the calendar month of their posting
 * date and sorted chronologically. Each group becomes a snapshot with sales, costs, profit and
 * margin. CalculateDeltas then compares each snapshot with the one before it in the list, and
 * BuildYearToDate sums every snapshot into one aggregate row. A month with no lines gets no
 * snapshot, so the "previous" entry can be more than one calendar month earlier.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Services;
using RenlaRa.Domain.Marketplace;
using static RenlaRa.Application.Marketplace.Services.FeeClassifier;

namespace RenlaRa.Application.Marketplace.Queries.GetMonthlyComparisonReport;

public class GetMonthlyComparisonReportQueryHandler : IRequestHandler<GetMonthlyComparisonReportQuery, MonthlyComparisonReportDto>
{
    private readonly ISettlementRepository _settlementRepository;

    public GetMonthlyComparisonReportQueryHandler(ISettlementRepository settlementRepository)
    {
        _settlementRepository = settlementRepository;
    }

    public async Task<MonthlyComparisonReportDto> Handle(GetMonthlyComparisonReportQuery request, CancellationToken cancellationToken)
    {
        // The default start is the first day of the month eleven months back. With the default end
        // of today, this spans twelve calendar months; for example, a request made in May starts
        // on June 1 of the previous year.
        var startDate = request.StartDate ?? new DateOnly(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-11);
        var endDate = request.EndDate ?? DateOnly.FromDateTime(DateTime.Today);

        // Load settlements for the period with lines included
        IEnumerable<Settlement> settlements;
        if (request.MarketplaceAccountId.HasValue)
        {
            var accountId = new MarketplaceAccountId(request.MarketplaceAccountId.Value);
            settlements = await _settlementRepository.GetByDateRangeAsync(accountId, startDate, endDate, includeLines: true, cancellationToken);
        }
        else
        {
            settlements = await _settlementRepository.GetAllByDateRangeAsync(startDate, endDate, includeLines: true, cancellationToken);
        }

        // Materialized once because the settlements are enumerated twice below: once for the line
        // groups and once for the per-month settlement counts.
        var settlementList = settlements.ToList();

        // Flatten all lines from all settlements
        var allLines = settlementList.SelectMany(s => s.Lines).ToList();

        // Group lines by (Year, Month) derived from PostingDate
        var lineGroups = allLines
            .GroupBy(l => new { l.PostingDate.Year, l.PostingDate.Month })
            .OrderBy(g => g.Key.Year)
            .ThenBy(g => g.Key.Month)
            .ToList();

        // Pre-compute settlement counts per month (distinct SettlementIds that have lines in the month)
        var settlementCountsByMonth = settlementList
            .SelectMany(s => s.Lines.Select(l => new { l.PostingDate.Year, l.PostingDate.Month, SettlementId = s.Id }))
            .GroupBy(x => new { x.Year, x.Month })
            .ToDictionary(
                g => g.Key,
                g => g.Select(x => x.SettlementId).Distinct().Count());

        var months = new List<MonthlySnapshotDto>();

        foreach (var group in lineGroups)
        {
            var year = group.Key.Year;
            var month = group.Key.Month;
            var lines = group.ToList();

            // The lookup matches because anonymous types with the same property names, types and
            // order compare by value. A settlement with lines in two months is counted in each of
            // those months.
            var settlementCount = settlementCountsByMonth.GetValueOrDefault(new { Year = year, Month = month }, 0);

            var snapshot = BuildMonthlySnapshot(year, month, lines, settlementCount);
            months.Add(snapshot);
        }

        // Compute deltas between consecutive months
        var monthsWithDeltas = CalculateDeltas(months);

        // Build year-to-date snapshot
        var yearToDate = BuildYearToDate(monthsWithDeltas);

        return new MonthlyComparisonReportDto
        {
            Months = monthsWithDeltas,
            YearToDate = yearToDate,
            StartDate = startDate,
            EndDate = endDate
        };
    }

    internal static MonthlySnapshotDto BuildMonthlySnapshot(int year, int month, IReadOnlyList<SettlementLine> lines, int settlementCount)
    {
        // Sales keep their sign. Refunds and shipping take absolute values, so they are subtracted
        // as positive costs whatever sign they are stored with.
        var grossSales = lines
            .Where(l => l.LineCategory == SettlementLineCategory.Sales)
            .Sum(l => l.Amount.Amount);

        var refunds = lines
            .Where(l => l.LineCategory == SettlementLineCategory.Refund)
            .Sum(l => Math.Abs(l.Amount.Amount));

        var shippingCosts = lines
            .Where(l => l.LineCategory == SettlementLineCategory.Shipping)
            .Sum(l => Math.Abs(l.Amount.Amount));

        var feeLines = lines.Where(l => l.LineCategory == SettlementLineCategory.Fee);
        var otherLines = lines.Where(l => l.LineCategory == SettlementLineCategory.Advertising);
        // Advertising lines go to ClassifyFees together with Fee lines, and only the combined
        // TotalFees is used here.
        var totalFees = ClassifyFees(feeLines, otherLines).TotalFees;

        // For example, sales 1000, fees 150, refunds 50 and shipping 30 give a net profit of 770
        // and a margin of 77.
        var netProfit = grossSales - totalFees - refunds - shippingCosts;

        // Zero or negative sales yield a margin of 0 instead of dividing by zero.
        var marginPercent = grossSales > 0
            ? (netProfit / grossSales) * 100
            : 0;

        // Count distinct orders that have lines in this month
        var orderCount = lines
            .Where(l => !string.IsNullOrWhiteSpace(l.OrderId))
            .Select(l => l.OrderId)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Count();

        // Formatted with the current culture, so the month abbreviation follows the thread's
        // locale.
        var label = new DateOnly(year, month, 1).ToString("MMM yyyy");

        return new MonthlySnapshotDto
        {
            Year = year,
            Month = month,
            Label = label,
            GrossSales = grossSales,
            TotalFees = totalFees,
            Refunds = refunds,
            ShippingCosts = shippingCosts,
            NetProfit = netProfit,
            MarginPercent = marginPercent,
            SettlementCount = settlementCount,
            OrderCount = orderCount
        };
    }

    internal static IReadOnlyList<MonthlySnapshotDto> CalculateDeltas(IReadOnlyList<MonthlySnapshotDto> months)
    {
        var result = new List<MonthlySnapshotDto>(months.Count);

        for (int i = 0; i < months.Count; i++)
        {
            var current = months[i];

            // The first snapshot has nothing to compare against, so its delta properties keep
            // their defaults.
            if (i == 0)
            {
                result.Add(current);
                continue;
            }

            var previous = months[i - 1];

            var grossSalesDelta = current.GrossSales - previous.GrossSales;
            // The percentage is null when the previous value is zero. For example, 800 to 1000
            // gives a delta of 200 and 25 percent.
            var grossSalesDeltaPercent = previous.GrossSales != 0
                ? (grossSalesDelta / previous.GrossSales) * 100
                : (decimal?)null;

            var netProfitDelta = current.NetProfit - previous.NetProfit;
            // With a negative previous profit the percentage takes the opposite sign; -100 to 50
            // gives a delta of 150 and -150 percent.
            var netProfitDeltaPercent = previous.NetProfit != 0
                ? (netProfitDelta / previous.NetProfit) * 100
                : (decimal?)null;

            var marginDelta = current.MarginPercent - previous.MarginPercent;

            // The with expression produces a copy, so the input snapshots are left unchanged.
            result.Add(current with
            {
                GrossSalesDelta = grossSalesDelta,
                GrossSalesDeltaPercent = grossSalesDeltaPercent,
                NetProfitDelta = netProfitDelta,
                NetProfitDeltaPercent = netProfitDeltaPercent,
                MarginDelta = marginDelta
            });
        }

        return result;
    }

    internal static MonthlySnapshotDto BuildYearToDate(IReadOnlyList<MonthlySnapshotDto> months)
    {
        // With no months, the row falls back to the current year and zero totals, so the report
        // always has an aggregate row.
        if (months.Count == 0)
        {
            return new MonthlySnapshotDto
            {
                Year = DateTime.Today.Year,
                Month = 0,
                Label = "Year to Date",
                GrossSales = 0,
                TotalFees = 0,
                Refunds = 0,
                ShippingCosts = 0,
                NetProfit = 0,
                MarginPercent = 0,
                SettlementCount = 0,
                OrderCount = 0
            };
        }

        var grossSales = months.Sum(m => m.GrossSales);
        var totalFees = months.Sum(m => m.TotalFees);
        var refunds = months.Sum(m => m.Refunds);
        var shippingCosts = months.Sum(m => m.ShippingCosts);
        var netProfit = months.Sum(m => m.NetProfit);
        // These counts are plain sums of the monthly values, so a settlement or order appearing in
        // two months is counted twice.
        var settlementCount = months.Sum(m => m.SettlementCount);
        var orderCount = months.Sum(m => m.OrderCount);

        // The margin is recomputed from the summed totals rather than averaged from the monthly
        // margins.
        var marginPercent = grossSales > 0
            ? (netProfit / grossSales) * 100
            : 0;

        return new MonthlySnapshotDto
        {
            Year = months[^1].Year,
            Month = 0,
            Label = "Year to Date",
            GrossSales = grossSales,
            TotalFees = totalFees,
            Refunds = refunds,
            ShippingCosts = shippingCosts,
            NetProfit = netProfit,
            MarginPercent = marginPercent,
            SettlementCount = settlementCount,
            OrderCount = orderCount
        };
    }
}
