/*
 * Builds profit-and-loss time series for holdings from closing prices over a date range,
 * optionally for one account only. Handle loads holdings with their securities, fetches the price
 * histories of the distinct securities in one call, and values each price against the holding's
 * share count and cost basis. BuildCombinedSeries then sums these into one portfolio series, and
 * BuildSummary reads the latest, peak and trough values from it.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetHoldingsPnlHistory;

public class GetHoldingsPnlHistoryQueryHandler : IRequestHandler<GetHoldingsPnlHistoryQuery, HoldingPnlHistoryResult>
{
    private readonly IHoldingRepository _holdingRepository;
    private readonly IPriceHistoryRepository _priceHistoryRepository;

    public GetHoldingsPnlHistoryQueryHandler(
        IHoldingRepository holdingRepository,
        IPriceHistoryRepository priceHistoryRepository)
    {
        _holdingRepository = holdingRepository;
        _priceHistoryRepository = priceHistoryRepository;
    }

    public async Task<HoldingPnlHistoryResult> Handle(
        GetHoldingsPnlHistoryQuery request,
        CancellationToken cancellationToken)
    {
        // A missing AccountId is passed to the repository as a null filter.
        var accountId = request.AccountId.HasValue ? new AccountId(request.AccountId.Value) : null;

        var holdings = await _holdingRepository.GetWithSecuritiesAsync(accountId, false, cancellationToken);

        if (holdings.Count == 0)
        {
            return new HoldingPnlHistoryResult();
        }

        // Only holdings whose security is loaded are queried, and Distinct keeps a security that
        // sits in several holdings from being requested twice.
        var securityIds = holdings
            .Where(h => h.Security != null)
            .Select(h => h.SecurityId)
            .Distinct()
            .ToList();

        var priceHistories = await _priceHistoryRepository.GetBySecuritiesAsync(
            securityIds, request.FromDate, request.ToDate, cancellationToken);

        var holdingSeries = new List<HoldingPnlSeriesDto>();

        foreach (var holding in holdings)
        {
            if (holding.Security == null)
            {
                continue;
            }

            // A security that is absent from the price dictionary, or has an empty list, produces
            // no series for that holding.
            if (!priceHistories.TryGetValue(holding.SecurityId, out var prices) || prices.Count == 0)
            {
                continue;
            }

            var shares = holding.Shares;
            var costBasisAmount = holding.CostBasis.Amount;

            // Example: 10 shares, a close of 12.00 and a cost basis of 100.00 give a market value
            // of 120.00, a P&L of 20.00 and 20%. A zero cost basis gives 0% instead of dividing by
            // zero.
            var dataPoints = prices
                .Select(p =>
                {
                    var marketValue = p.ClosePrice.Amount * shares;
                    var pnlAmount = marketValue - costBasisAmount;
                    var pnlPercent = costBasisAmount != 0 ? (pnlAmount / costBasisAmount) * 100m : 0m;

                    return new PnlDataPointDto
                    {
                        Date = p.PriceDate,
                        MarketValue = marketValue,
                        PnlAmount = pnlAmount,
                        PnlPercent = pnlPercent
                    };
                })
                .ToList();

            holdingSeries.Add(new HoldingPnlSeriesDto
            {
                HoldingId = holding.Id.Value,
                SecurityId = holding.SecurityId.Value,
                Symbol = holding.Security.Symbol,
                SecurityName = holding.Security.Name,
                Shares = shares,
                CostBasis = costBasisAmount,
                DataPoints = dataPoints
            });
        }

        // Every holding may have been skipped, so this second check keeps the combine and summary
        // steps from running on no data.
        if (holdingSeries.Count == 0)
        {
            return new HoldingPnlHistoryResult();
        }

        var combinedSeries = BuildCombinedSeries(holdingSeries);
        var summary = BuildSummary(holdingSeries, combinedSeries);

        return new HoldingPnlHistoryResult
        {
            HoldingSeries = holdingSeries,
            CombinedSeries = combinedSeries,
            Summary = summary
        };
    }

    /// <summary>
    /// Each holding's last known point is carried forward to dates on which it has no price. Until
    /// its first date a holding adds nothing, not even its cost basis. Example: A has days 1 and 3,
    /// B only day 2; day 1 sums A alone, and day 3 sums A's day-3 point with B's day-2 point.
    /// ToDictionary throws on a repeated key, so each series may hold only one point per date.
    /// </summary>
    private static List<PnlDataPointDto> BuildCombinedSeries(List<HoldingPnlSeriesDto> holdingSeries)
    {
        // Collect all distinct dates across all holdings, sorted ascending
        var allDates = holdingSeries
            .SelectMany(s => s.DataPoints.Select(dp => dp.Date))
            .Distinct()
            .OrderBy(d => d)
            .ToList();

        // Build per-holding lookup: date → data point
        var lookups = holdingSeries
            .Select(s => s.DataPoints.ToDictionary(dp => dp.Date))
            .ToList();

        var combined = new List<PnlDataPointDto>();
        // A slot stays null until that holding's first point, which marks it as not yet
        // contributing.
        var latestPerHolding = new PnlDataPointDto[holdingSeries.Count];

        foreach (var date in allDates)
        {
            decimal totalMarketValue = 0m;
            decimal totalPnlAmount = 0m;
            decimal totalCostBasis = 0m;

            for (int i = 0; i < holdingSeries.Count; i++)
            {
                if (lookups[i].TryGetValue(date, out var point))
                {
                    latestPerHolding[i] = point;
                }

                var dp = latestPerHolding[i];
                if (dp != null)
                {
                    totalMarketValue += dp.MarketValue;
                    totalPnlAmount += dp.PnlAmount;
                    totalCostBasis += holdingSeries[i].CostBasis;
                }
            }

            // The percentage divides by the cost basis of only those holdings already contributing
            // on this date, so it matches the summed market value.
            var totalPnlPercent = totalCostBasis != 0 ? (totalPnlAmount / totalCostBasis) * 100m : 0m;

            combined.Add(new PnlDataPointDto
            {
                Date = date,
                MarketValue = totalMarketValue,
                PnlAmount = totalPnlAmount,
                PnlPercent = totalPnlPercent
            });
        }

        return combined;
    }

    private static PnlSummaryDto BuildSummary(
        List<HoldingPnlSeriesDto> holdingSeries,
        List<PnlDataPointDto> combinedSeries)
    {
        // By the last combined date every included holding has at least one point, so this total
        // equals the cost basis behind the final combined point.
        var totalCostBasis = holdingSeries.Sum(s => s.CostBasis);

        if (combinedSeries.Count == 0)
        {
            return new PnlSummaryDto { TotalCostBasis = totalCostBasis };
        }

        var latestPnl = combinedSeries[^1].PnlAmount;
        var latestPnlPercent = totalCostBasis != 0 ? (latestPnl / totalCostBasis) * 100m : 0m;

        // Peak and trough are chosen by the summed P&L amount, not by percentage.
        var peak = combinedSeries.MaxBy(p => p.PnlAmount)!;
        var trough = combinedSeries.MinBy(p => p.PnlAmount)!;

        return new PnlSummaryDto
        {
            CurrentTotalPnl = latestPnl,
            CurrentTotalPnlPercent = latestPnlPercent,
            TotalCostBasis = totalCostBasis,
            PeakPnl = peak.PnlAmount,
            PeakPnlDate = peak.Date,
            TroughPnl = trough.PnlAmount,
            TroughPnlDate = trough.Date
        };
    }
}
