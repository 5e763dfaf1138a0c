/*
 * Lists the SKUs sold on each platform, with how often they sold and any cost already stored for
 * them. Handle loads a year of settlements with their lines and keeps only those from active
 * accounts, optionally on a single platform. It groups the sales lines by SKU and platform, then
 * matches each group to a stored cost with the same pair. The list comes back ordered by sales
 * count, highest first.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetProductCosts;

public class GetProductCostsQueryHandler
    : IRequestHandler<GetProductCostsQuery, GetProductCostsResult>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly IMarketplaceProductCostRepository _productCostRepository;
    private readonly ILogger<GetProductCostsQueryHandler> _logger;

    public GetProductCostsQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository,
        IMarketplaceProductCostRepository productCostRepository,
        ILogger<GetProductCostsQueryHandler> logger)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _productCostRepository = productCostRepository;
        _logger = logger;
    }

    public async Task<GetProductCostsResult> Handle(
        GetProductCostsQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation(
            "Fetching product costs, Platform: {Platform}", request.Platform);

        // Use a wide settlement window (last 12 months) to ensure all SKUs are captured.
        var settlements = (await _settlementRepository.GetAllByDateRangeAsync(
            DateOnly.FromDateTime(DateTime.Today).AddMonths(-12),
            DateOnly.FromDateTime(DateTime.Today),
            includeLines: true,
            cancellationToken)).ToList();

        // The lookup maps account IDs to platforms; sales from accounts not in it are left out.
        var accounts = (await _marketplaceAccountRepository.GetActiveAsync(cancellationToken)).ToList();
        // ToDictionary throws if two active accounts share an Id.
        var accountLookup = accounts.ToDictionary(a => a.Id);

        // Filter by platform if specified
        if (request.Platform.HasValue)
        {
            var platformAccountIds = accounts
                .Where(a => a.Platform == request.Platform.Value)
                .Select(a => a.Id)
                .ToHashSet();

            // The ID set holds only active accounts, so settlements from inactive accounts on the
            // chosen platform are dropped here too.
            settlements = settlements
                .Where(s => platformAccountIds.Contains(s.MarketplaceAccountId))
                .ToList();
        }

        // Aggregate SKUs across all selected settlements
        var skuData = settlements
            .SelectMany(s => s.Lines.Select(l => new { Settlement = s, Line = l }))
            .Where(x => !string.IsNullOrWhiteSpace(x.Line.Sku)
                        && x.Line.LineCategory == SettlementLineCategory.Sales
                        && accountLookup.ContainsKey(x.Settlement.MarketplaceAccountId))
            .GroupBy(x => new
            {
                x.Line.Sku,
                Platform = accountLookup[x.Settlement.MarketplaceAccountId].Platform
            })
            .Select(g => new
            {
                g.Key.Sku,
                g.Key.Platform,
                UnitsSold = g.Count(),
                ProductName = g.Select(x => x.Line.AmountDescription)
                                .FirstOrDefault(d => !string.IsNullOrWhiteSpace(d))
            })
            .OrderByDescending(x => x.UnitsSold)
            .ToList();

        // Load existing costs for lookup
        var existingCosts = await _productCostRepository.GetAllAsync(cancellationToken);
        // Keyed on the same (Sku, Platform) pair as the SKU groups; ToDictionary throws if the
        // repository returns two costs for one pair.
        var costLookup = existingCosts.ToDictionary(c => (c.Sku, c.Platform), c => c);

        // UnitsSold is the number of matching sales lines, not a summed quantity. For example, SKU
        // A with three lines under one account and two under another account on the same platform
        // gives one entry with UnitsSold 5.
        var products = skuData.Select(sku =>
        {
            // On a miss, cost stays null, so CurrentCostPerUnit and ExistingCostId come out null
            // and mark a SKU with no stored cost yet.
            costLookup.TryGetValue((sku.Sku, sku.Platform), out var cost);
            // A stored product name takes precedence. Only when it is null does the first
            // non-blank line description from the group stand in.
            return new ProductCostEntryDto
            {
                Sku = sku.Sku,
                ProductName = cost?.ProductName ?? sku.ProductName,
                Platform = sku.Platform,
                UnitsSold = sku.UnitsSold,
                CurrentCostPerUnit = cost?.CostPerUnit.Amount,
                ExistingCostId = cost?.Id.Value
            };
        }).ToList();

        return new GetProductCostsResult { Products = products };
    }
}
