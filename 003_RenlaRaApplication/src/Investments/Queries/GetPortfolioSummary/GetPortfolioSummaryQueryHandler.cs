/*
 * Builds a portfolio summary from holdings loaded with their securities, optionally limited to one
 * account. Totals are sums over holding amounts, and every percentage divides by its base only
 * when that base is nonzero, otherwise it is zero. Cost basis counts every holding. Value,
 * allocation and top holdings skip holdings that lack a current value, and allocation and top
 * holdings also skip holdings with no security. An empty holding list short-circuits to an
 * all-zero summary that leaves AssetAllocation and TopHoldings unset.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetPortfolioSummary;

public class GetPortfolioSummaryQueryHandler : IRequestHandler<GetPortfolioSummaryQuery, PortfolioSummaryDto>
{
    private readonly IHoldingRepository _holdingRepository;

    public GetPortfolioSummaryQueryHandler(IHoldingRepository holdingRepository)
    {
        _holdingRepository = holdingRepository;
    }

    public async Task<PortfolioSummaryDto> Handle(GetPortfolioSummaryQuery request, CancellationToken cancellationToken)
    {
        var accountId = request.AccountId.HasValue ? new AccountId(request.AccountId.Value) : null;
        var holdings = await _holdingRepository.GetWithSecuritiesAsync(accountId, cancellationToken: cancellationToken);

        if (holdings.Count == 0)
        {
            return new PortfolioSummaryDto
            {
                TotalValue = 0,
                TotalCostBasis = 0,
                TotalUnrealizedGainLoss = 0,
                TotalUnrealizedGainLossPercent = 0,
                DayChange = 0,
                DayChangePercent = 0,
                HoldingsCount = 0
            };
        }

        var totalCostBasis = holdings.Sum(h => h.CostBasis.Amount);
        // Holdings without a current value add nothing here but still add to cost basis above,
        // which lowers the unrealized gain. For example, costs of 100 and 50 with values of 120
        // and null give a value of 120 and a gain of 120 - 150 = -30.
        var totalValue = holdings.Where(h => h.CurrentValue != null).Sum(h => h.CurrentValue!.Amount);
        var totalDayGainLoss = holdings.Where(h => h.DayGainLoss != null).Sum(h => h.DayGainLoss!.Amount);
        // Yesterday's value is rebuilt from today's value minus the day's change. For example, a
        // value of 1,050 with a day gain of 50 gives 1,000, which makes the day change 50 / 1,000
        // * 100 = 5%.
        var previousValue = totalValue - totalDayGainLoss;
        var dayChangePercent = previousValue != 0 ? (totalDayGainLoss / previousValue) * 100 : 0;
        var totalUnrealizedGainLoss = totalValue - totalCostBasis;
        // For example, a cost basis of 800 and a value of 1,000 give a gain of 200 and 200 / 800 *
        // 100 = 25%.
        var totalUnrealizedGainLossPercent = totalCostBasis != 0 ? (totalUnrealizedGainLoss / totalCostBasis) * 100 : 0;

        // Calculate asset allocation by security type
        var assetAllocation = holdings
            .Where(h => h.Security != null && h.CurrentValue != null)
            .GroupBy(h => h.Security!.Type)
            .Select(g => new AssetAllocationDto
            {
                Type = g.Key,
                TypeName = g.Key.GetDisplayName(),
                Value = g.Sum(h => h.CurrentValue!.Amount),
                Percentage = totalValue != 0 ? (g.Sum(h => h.CurrentValue!.Amount) / totalValue) * 100 : 0
            })
            .OrderByDescending(a => a.Value)
            .ToList();

        // Get top holdings by value
        var topHoldings = holdings
            .Where(h => h.Security != null && h.CurrentValue != null)
            .OrderByDescending(h => h.CurrentValue!.Amount)
            .Take(request.TopHoldingsCount)
            .Select(h => new TopHoldingDto
            {
                Symbol = h.Security!.Symbol,
                Name = h.Security.Name,
                Value = h.CurrentValue!.Amount,
                Percentage = totalValue != 0 ? (h.CurrentValue.Amount / totalValue) * 100 : 0,
                GainLossPercent = h.UnrealizedGainLossPercent
            })
            .ToList();

        // HoldingsCount counts every loaded holding, including those left out of allocation and
        // top holdings. A TopHoldingsCount of zero or less yields an empty TopHoldings list,
        // because Take returns nothing for such counts.
        return new PortfolioSummaryDto
        {
            TotalValue = totalValue,
            TotalCostBasis = totalCostBasis,
            TotalUnrealizedGainLoss = totalUnrealizedGainLoss,
            TotalUnrealizedGainLossPercent = totalUnrealizedGainLossPercent,
            DayChange = totalDayGainLoss,
            DayChangePercent = dayChangePercent,
            HoldingsCount = holdings.Count,
            AssetAllocation = assetAllocation,
            TopHoldings = topHoldings
        };
    }
}
