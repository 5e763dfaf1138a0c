/*
 * Builds a portfolio report by loading holdings with their securities for an optional account,
 * turning each holding into a row of price, value, cost and gain figures, and totalling the rows.
 * Active accounts are fetched only when holdings exist, and are used to name each row's account.
 * Rows are sorted by market value, largest first, and the percentages are rounded to two decimals.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetInvestmentPortfolioReport;

public class GetInvestmentPortfolioReportQueryHandler : IRequestHandler<GetInvestmentPortfolioReportQuery, InvestmentPortfolioReportDto>
{
    private readonly IHoldingRepository _holdingRepository;
    private readonly IAccountRepository _accountRepository;

    public GetInvestmentPortfolioReportQueryHandler(IHoldingRepository holdingRepository, IAccountRepository accountRepository)
    {
        _holdingRepository = holdingRepository;
        _accountRepository = accountRepository;
    }

    public async Task<InvestmentPortfolioReportDto> Handle(GetInvestmentPortfolioReportQuery request, CancellationToken cancellationToken)
    {
        AccountId? accountId = request.AccountId.HasValue ? new AccountId(request.AccountId.Value) : null;
        var holdings = await _holdingRepository.GetWithSecuritiesAsync(accountId, includeZeroShares: false, cancellationToken);

        // With no holdings, an empty report is returned and the account lookup is skipped.
        if (holdings.Count == 0)
            return new InvestmentPortfolioReportDto();

        var accountsList = await _accountRepository.GetActiveAccountsAsync(cancellationToken);
        // Holdings whose account is missing from this list get the name Unknown; duplicate Ids
        // would make ToDictionary throw.
        var accountNameById = accountsList.ToDictionary(a => a.Id, a => a.Name);

        var rows = new List<PortfolioHoldingRowDto>();
        foreach (var h in holdings)
        {
            var symbol = h.Security?.Symbol ?? "???";
            var securityName = h.Security?.Name ?? "Unknown";
            var securityType = h.Security?.Type.ToString() ?? "Unknown";
            var accountName = accountNameById.TryGetValue(h.AccountId, out var aName) ? aName : "Unknown";

            // The security's last price is preferred over the institution price, and the reported
            // current value over shares times price, e.g. 10 shares at 25 gives 250.
            var currentPrice = h.Security?.LastPrice?.Amount ?? h.InstitutionPrice;
            var marketValue = h.CurrentValue?.Amount ?? h.Shares * currentPrice;
            var costBasis = h.CostBasis.Amount;
            var gainLoss = marketValue - costBasis;
            // A zero cost basis yields 0% instead of dividing by zero; e.g. value 250 on cost 200
            // gives 50 / 200 * 100 = 25%.
            var gainLossPercent = costBasis != 0 ? (gainLoss / costBasis) * 100m : 0m;

            var dayChange = h.DayGainLoss?.Amount;
            decimal? dayChangePercent = null;
            // Measured against the prior value, which is market value minus the change: value 110
            // with change 10 gives 10 / 100 * 100 = 10%; it stays null when there is no change or
            // the prior value is zero.
            if (dayChange.HasValue && (marketValue - dayChange.Value) != 0)
                dayChangePercent = (dayChange.Value / (marketValue - dayChange.Value)) * 100m;

            rows.Add(new PortfolioHoldingRowDto(
                symbol,
                securityName,
                securityType,
                accountName,
                h.AccountId.Value,
                h.Shares,
                currentPrice,
                marketValue,
                costBasis,
                gainLoss,
                Math.Round(gainLossPercent, 2),
                dayChange,
                dayChangePercent.HasValue ? Math.Round(dayChangePercent.Value, 2) : null));
        }

        // Largest holdings come first; the totals below do not depend on this order.
        rows = rows.OrderByDescending(r => r.MarketValue).ToList();

        var totalMarketValue = rows.Sum(r => r.MarketValue);
        var totalCostBasis = rows.Sum(r => r.CostBasis);
        var totalGainLoss = totalMarketValue - totalCostBasis;
        var totalGainLossPercent = totalCostBasis != 0 ? Math.Round((totalGainLoss / totalCostBasis) * 100m, 2) : 0m;
        // Rows without a day change count as zero here, while their market value still enters the
        // prior-value base below.
        var totalDayChange = rows.Where(r => r.DayChange.HasValue).Sum(r => r.DayChange!.Value);
        var totalDayChangePercent = (totalMarketValue - totalDayChange) != 0
            ? Math.Round((totalDayChange / (totalMarketValue - totalDayChange)) * 100m, 2)
            : 0m;

        return new InvestmentPortfolioReportDto
        {
            TotalMarketValue = totalMarketValue,
            TotalCostBasis = totalCostBasis,
            TotalGainLoss = totalGainLoss,
            TotalGainLossPercent = totalGainLossPercent,
            TotalDayChange = totalDayChange,
            TotalDayChangePercent = totalDayChangePercent,
            Holdings = rows
        };
    }
}
