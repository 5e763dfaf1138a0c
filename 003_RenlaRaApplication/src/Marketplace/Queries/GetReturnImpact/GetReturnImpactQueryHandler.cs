/*
 * Measures how returns affect each marketplace platform over a period, using settlements of active
 * accounts only. Settlements are grouped by the platform of their account, so several accounts on
 * one platform are merged. For each group the settlement line helper selects lines according to
 * the request's date mode. The handler then counts distinct sales and refund orders, sums refunded
 * money, and estimates fees lost on returns from the group's fee-to-sales ratio.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Helpers;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetReturnImpact;

public class GetReturnImpactQueryHandler : IRequestHandler<GetReturnImpactQuery, GetReturnImpactResult>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly ILogger<GetReturnImpactQueryHandler> _logger;

    public GetReturnImpactQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository,
        ILogger<GetReturnImpactQueryHandler> logger)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _logger = logger;
    }

    public async Task<GetReturnImpactResult> Handle(
        GetReturnImpactQuery request, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Fetching return impact for {Start} to {End}",
            request.PeriodStart, request.PeriodEnd);

        // Get marketplace accounts for platform name mapping
        var activeAccounts = (await _marketplaceAccountRepository.GetActiveAsync(cancellationToken)).ToList();
        // ToDictionary throws if two accounts share an Id.
        var accountLookup = activeAccounts.ToDictionary(a => a.Id);
        var accountIds = new HashSet<MarketplaceAccountId>(activeAccounts.Select(a => a.Id));

        // Fetch settlements by date range, scoped to accounts we have in lookup
        var settlements = (await _settlementRepository.GetAllByDateRangeAsync(
                request.PeriodStart, request.PeriodEnd, true, cancellationToken))
            .Where(s => accountIds.Contains(s.MarketplaceAccountId))
            .ToList();

        // Group by platform
        var byPlatform = settlements
            .Where(s => accountLookup.ContainsKey(s.MarketplaceAccountId))
            .GroupBy(s => accountLookup[s.MarketplaceAccountId].Platform)
            .ToList();

        var platforms = new List<ReturnImpactDto>();

        foreach (var group in byPlatform)
        {
            var platform = group.Key;
            // The date mode and period are passed on, so which lines count is decided by the
            // helper and not only by the settlement date range above.
            var allLines = SettlementLineHelper.GetLines(group.ToList(), request.DateMode, request.PeriodStart, request.PeriodEnd);

            // Count distinct orders by OrderId
            var allOrders = allLines
                .Where(l => l.LineCategory == SettlementLineCategory.Sales && !string.IsNullOrWhiteSpace(l.OrderId))
                .Select(l => l.OrderId!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var returnOrders = allLines
                .Where(l => l.LineCategory == SettlementLineCategory.Refund && !string.IsNullOrWhiteSpace(l.OrderId))
                .Select(l => l.OrderId!)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            var totalOrders = allOrders.Count;
            var totalReturns = returnOrders.Count;
            // For example, 40 distinct sales orders and 3 refunded orders give 7.5. A refunded
            // order need not appear among the sales orders, so the rate can exceed 100.
            var returnRate = totalOrders > 0 ? (decimal)totalReturns / totalOrders * 100 : 0m;

            // Every refund line counts here, including those without an order ID that were
            // excluded from the return count.
            var refundedAmount = allLines
                .Where(l => l.LineCategory == SettlementLineCategory.Refund)
                .Sum(l => Math.Abs(l.Amount.Amount));

            // Fees lost on returns: refunded amount times the ratio of fees to total sales.
            var feeLines = allLines.Where(l =>
                l.LineCategory == SettlementLineCategory.Fee ||
                l.LineCategory == SettlementLineCategory.Adjustment ||
                l.LineCategory == SettlementLineCategory.Shipping).ToList();
            // Fee, adjustment and shipping lines are summed as magnitudes, so credits and
            // charges both add to the total.
            var totalFees = feeLines.Sum(l => Math.Abs(l.Amount.Amount));

            // Sales lines keep their sign here, so negative sales lines lower total sales and
            // can make the ratio below 0.
            var totalSales = allLines
                .Where(l => l.LineCategory == SettlementLineCategory.Sales)
                .Sum(l => l.Amount.Amount);

            // Zero or negative total sales give a ratio of 0 instead of dividing.
            var feeRatio = totalSales > 0
                ? totalFees / totalSales
                : 0m;

            // For example, fees of 300 on sales of 2000 give a ratio of 0.15, and refunds of 400
            // then give 60 in fees lost.
            var nonRefundedFeesLost = refundedAmount * feeRatio;

            platforms.Add(new ReturnImpactDto
            {
                PlatformName = platform.ToString(),
                Platform = platform,
                TotalOrders = totalOrders,
                TotalReturns = totalReturns,
                ReturnRate = returnRate,
                RefundedAmount = refundedAmount,
                NonRefundedFeesLost = nonRefundedFeesLost,
                HasSufficientData = totalOrders >= 10
            });
        }

        return new GetReturnImpactResult { Platforms = platforms };
    }
}
