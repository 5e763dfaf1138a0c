/*
 * Works out per-SKU profit for a period. It loads marketplace accounts (by platform when one is
 * given, otherwise the active ones), keeps only those accounts' settlements in the date range, and
 * lets SettlementLineHelper pick the lines by date mode. Lines are grouped by SKU. Each group
 * takes its platform from the account of the first settlement holding that SKU, and that platform
 * plus the upper-cased SKU keys the in-memory cost table. Revenue, fees, units and cost of goods
 * give net profit and profit per unit, and the rows come back sorted by profit per unit.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Helpers;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetSkuProfitability;

public class GetSkuProfitabilityQueryHandler : IRequestHandler<GetSkuProfitabilityQuery, GetSkuProfitabilityResult>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly IMarketplaceProductCostRepository _productCostRepository;
    private readonly ILogger<GetSkuProfitabilityQueryHandler> _logger;

    public GetSkuProfitabilityQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository,
        IMarketplaceProductCostRepository productCostRepository,
        ILogger<GetSkuProfitabilityQueryHandler> logger)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _productCostRepository = productCostRepository;
        _logger = logger;
    }

    public async Task<GetSkuProfitabilityResult> Handle(GetSkuProfitabilityQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Fetching SKU profitability for {Start} to {End}, Platform: {Platform}", request.PeriodStart, request.PeriodEnd, request.Platform);

        // ToList materialises the accounts once so that both the dictionary and the id set below
        // enumerate the same list.
        var activeAccounts = (request.Platform != null
            ? await _marketplaceAccountRepository.GetByPlatformAsync(request.Platform.Value, cancellationToken)
            : await _marketplaceAccountRepository.GetActiveAsync(cancellationToken)).ToList();

        // Account ids must be unique or ToDictionary throws; the dictionary later maps a
        // settlement back to its account's platform.
        var accountsById = activeAccounts.ToDictionary(a => a.Id);
        var accountIds = new HashSet<MarketplaceAccountId>(activeAccounts.Select(a => a.Id));

        // Only settlements belonging to the selected accounts are used, with their lines.
        var settlements = (await _settlementRepository.GetAllByDateRangeAsync(
                request.PeriodStart, request.PeriodEnd, includeLines: true, cancellationToken))
            .Where(s => accountIds.Contains(s.MarketplaceAccountId))
            .ToList();

        // Every total below is built only from the lines this helper returns for the chosen date
        // mode and period bounds.
        var lines = SettlementLineHelper.GetLines(settlements, request.DateMode, request.PeriodStart, request.PeriodEnd);

        // Load cost table once and build an in-memory lookup
        var allCosts = (await _productCostRepository.GetAllAsync(cancellationToken)).ToDictionary(
            c => (Sku: c.Sku.ToUpperInvariant(), c.Platform),
            c => c);

        // Lines with a null or blank SKU are dropped. Grouping is an exact string match, so "abc"
        // and "ABC" become separate rows although both hit the same cost entry.
        var groupedBySku = lines.Where(l => !string.IsNullOrWhiteSpace(l.Sku)).GroupBy(l => l.Sku).ToList();
        var hasCogs = false;
        var profitability = new List<SkuProfitabilityDto>();

        foreach (var group in groupedBySku)
        {
            var sku = group.Key;
            var skuLines = group.ToList();
            // If no settlement is found, or its account is absent from accountsById, the platform
            // stays null and no cost lookup happens.
            var matchedSettlement = settlements.FirstOrDefault(s => s.Lines.Any(l => l.Sku == sku));

            MarketplacePlatform? resolvedPlatform = null;
            if (matchedSettlement != null && accountsById.TryGetValue(matchedSettlement.MarketplaceAccountId, out var matchedAccount))
                resolvedPlatform = matchedAccount.Platform;

            // Sales lines are summed with their sign, so negative Sales lines lower revenue.
            var revenue = skuLines.Where(l => l.LineCategory == SettlementLineCategory.Sales).Sum(l => l.Amount.Amount);
            // Fees are posted as negative amounts and summed with the sign reversed, so a fee line
            // posted as -3 and a refund of +3 net to 0.
            var fees = -skuLines.Where(l => l.LineCategory == SettlementLineCategory.Fee || l.LineCategory == SettlementLineCategory.Advertising).Sum(l => l.Amount.Amount);
            // Units are counted as Sales lines with an order id and a positive amount, so an order
            // holding two of the same SKU on two lines counts twice and a refund line adds none;
            // Sales lines without an order id add revenue but no units.
            var unitsSold = skuLines.Count(l => l.LineCategory == SettlementLineCategory.Sales && l.Amount.Amount > 0 && !string.IsNullOrWhiteSpace(l.OrderId));

            decimal? costPerUnit = null;
            decimal? totalCogs = null;
            string? productName = null;
            var cogsFound = false;

            // A cost only matches when both the platform and the upper-cased SKU agree; with no
            // match, the cost fields stay null and HasCogs is false for this row.
            if (resolvedPlatform != null && allCosts.TryGetValue((sku.ToUpperInvariant(), resolvedPlatform.Value), out var cost))
            {
                costPerUnit = cost.CostPerUnit.Amount;
                // For example, a cost of 10 per unit with 2 units gives a COGS of 20.
                totalCogs = costPerUnit.Value * unitsSold;
                productName = cost.ProductName;
                cogsFound = true;
                hasCogs = true;
            }

            // Example: Sales lines of 30 and 20 on two orders and fee lines of -5 and -2 give
            // revenue 50, fees 7, 2 units, COGS 20 and a net of 23, which is 11.5 per unit. With
            // no cost found, COGS counts as 0 and the net is 43.
            var netProfit = revenue - fees - (totalCogs ?? 0);
            // Zero units yields 0 rather than dividing, so a SKU with only fee lines shows 0 per
            // unit even when its net profit is negative.
            var profitPerUnit = unitsSold > 0 ? netProfit / unitsSold : 0m;

            profitability.Add(new SkuProfitabilityDto
            {
                Sku = sku,
                ProductName = productName,
                Platform = resolvedPlatform,
                UnitsSold = unitsSold,
                Revenue = revenue,
                Fees = fees,
                CostPerUnit = costPerUnit,
                TotalCogs = totalCogs,
                NetProfit = netProfit,
                ProfitPerUnit = profitPerUnit,
                HasCogs = cogsFound
            });
        }

        // The ascending sort lists the lowest profit per unit first.
        profitability = profitability.OrderBy(p => p.ProfitPerUnit).ToList();

        // The result-level HasCogs is true when at least one SKU matched a cost entry.
        return new GetSkuProfitabilityResult { Products = profitability, HasCogs = hasCogs };
    }
}
