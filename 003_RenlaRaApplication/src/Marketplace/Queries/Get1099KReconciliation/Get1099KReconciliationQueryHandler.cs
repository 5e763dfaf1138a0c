/*
 * Builds a tax-year reconciliation of marketplace settlement lines against 1099-K gross sales, for
 * one platform or for all of them. Handle loads the year's settlements with their lines and every
 * marketplace account, and narrows the settlements to the requested platform's accounts when one
 * is given. It then picks lines by the date mode and feeds them to static builders for combined
 * totals, a sales-tax row and Schedule C mappings. Per-platform figures are regrouped from the
 * settlements through the account lookup. The Schedule C builder reads the combined totals, so
 * those must be built first.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Helpers;
using RenlaRa.Application.Marketplace.Services;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.Get1099KReconciliation;

/// <summary>
/// Handles the query to build a 1099-K reconciliation report from settlement lines.
/// Aggregates gross sales, fees, refunds, and tax collected, then produces Schedule C line
/// mappings and per-platform breakdowns.
/// </summary>
public class Get1099KReconciliationQueryHandler
    : IRequestHandler<Get1099KReconciliationQuery, Get1099KReconciliationResult>
{
    /// <summary>
    /// Settlements are loaded for the whole tax year with their lines included, since every total
    /// below is summed from lines.
    /// </summary>
    private readonly ISettlementRepository _settlementRepository;
    /// <summary>
    /// Accounts supply the platform of each settlement, both for the platform filter and for the
    /// per-platform grouping.
    /// </summary>
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly ILogger<Get1099KReconciliationQueryHandler> _logger;

    /// <summary>Initializes a new instance of the <see cref="Get1099KReconciliationQueryHandler"/> class.</summary>
    public Get1099KReconciliationQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository,
        ILogger<Get1099KReconciliationQueryHandler> logger)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<Get1099KReconciliationResult> Handle(
        Get1099KReconciliationQuery request,
        CancellationToken cancellationToken)
    {
        // Platform is nullable, and a null value means all platforms are included.
        _logger.LogInformation(
            "Fetching 1099-K reconciliation for tax year {TaxYear}, Platform: {Platform}",
            request.TaxYear,
            request.Platform);

        // The tax year is treated as a calendar year, so 2024 gives 2024-01-01 through 2024-12-31,
        // with both ends passed to the repository and to the line picker.
        var startDate = new DateOnly(request.TaxYear, 1, 1);
        var endDate = new DateOnly(request.TaxYear, 12, 31);

        var allSettlements = (await _settlementRepository
            .GetAllByDateRangeAsync(startDate, endDate, includeLines: true, cancellationToken)).ToList();

        var allAccounts = (await _marketplaceAccountRepository.GetAllAsync(cancellationToken)).ToList();
        // ToDictionary throws if two accounts share an Id, so account Ids must be unique here.
        var accountLookup = allAccounts.ToDictionary(a => a.Id);

        if (request.Platform.HasValue)
        {
            // A HashSet keeps the per-settlement membership test cheap when there are many
            // settlements.
            var platformAccountIds = allAccounts
                .Where(a => a.Platform == request.Platform.Value)
                .Select(a => a.Id)
                .ToHashSet();

            // Settlements whose account is not among the loaded accounts drop out here when a
            // platform is given. Without a platform they stay in the combined totals, but the
            // per-platform builder still skips them.
            allSettlements = allSettlements
                .Where(s => platformAccountIds.Contains(s.MarketplaceAccountId))
                .ToList();
        }

        // Lines are picked once by the date mode and shared by the combined, sales-tax and Schedule C
        // builders; the per-platform builder regroups from the settlements and picks the same way.
        var allLines = SettlementLineHelper.GetLines(allSettlements, request.DateMode, startDate, endDate);

        var combined = BuildTaxReconciliation(allLines);
        // Per-platform nets leave out shipping and adjustments, so their sum can differ from the
        // combined net.
        var perPlatform = BuildPerPlatformBreakdowns(allSettlements, accountLookup, request.DateMode, startDate, endDate);
        var salesTaxByState = BuildSalesTaxSummary(allLines);
        // This takes the already built combined DTO, so it must run after BuildTaxReconciliation.
        var scheduleCLines = BuildScheduleCLines(allLines, combined);

        return new Get1099KReconciliationResult
        {
            Combined = combined,
            PerPlatform = perPlatform,
            SalesTaxByState = salesTaxByState,
            ScheduleCLines = scheduleCLines,
        };
    }

    /// <summary>
    /// Internal so it can be called outside the handler. It works on any line list, and an empty
    /// list yields all zeros with IsFullyReconciled true.
    /// </summary>
    internal static TaxReconciliation1099KDto BuildTaxReconciliation(
        IReadOnlyList<SettlementLine> lines)
    {
        // Sales are summed with their sign, so a negative sales line lowers gross, while every
        // other bucket takes absolute values and is always subtracted.
        var grossSales = lines
            .Where(l => l.LineCategory is SettlementLineCategory.Sales)
            .Sum(l => l.Amount.Amount);

        // Advertising is counted with platform fees here. The Schedule C builder later splits it
        // back out.
        var fees = lines
            .Where(l => l.LineCategory is SettlementLineCategory.Fee or SettlementLineCategory.Advertising)
            .Sum(l => Math.Abs(l.Amount.Amount));

        var refunds = lines
            .Where(l => l.LineCategory is SettlementLineCategory.Refund)
            .Sum(l => Math.Abs(l.Amount.Amount));

        var salesTaxCollected = lines
            .Where(l => l.LineCategory is SettlementLineCategory.Tax)
            .Sum(l => Math.Abs(l.Amount.Amount));

        var shippingReimbursements = lines
            .Where(l => l.LineCategory is SettlementLineCategory.Shipping)
            .Sum(l => Math.Abs(l.Amount.Amount));

        // Adjustments and uncategorised lines all go into one bucket and are always
        // treated as deductions, whatever their sign.
        var otherAdjustments = lines
            .Where(l => l.LineCategory is SettlementLineCategory.Adjustment
                or SettlementLineCategory.Unknown)
            .Sum(l => Math.Abs(l.Amount.Amount));

        // Example: gross 1000, fees 150, refunds 50, tax 80, shipping 20, other 0 gives net 700.
        var netRevenue = grossSales - fees - refunds - salesTaxCollected
            - shippingReimbursements - otherAdjustments;

        // With the same example, explained is 150 + 50 + 80 + 20 + 0 = 300.
        var differenceExplained = fees + refunds + salesTaxCollected
            + shippingReimbursements + otherAdjustments;

        // Continuing the example, 1000 - 700 - 300 = 0, so the report counts as fully reconciled.
        // The flag allows any gap under one cent.
        var unreconciled = grossSales - netRevenue - differenceExplained;

        return new TaxReconciliation1099KDto
        {
            GrossSales = grossSales,
            MarketplaceFees = fees,
            RefundsIssued = refunds,
            SalesTaxCollectedByPlatform = salesTaxCollected,
            ShippingReimbursements = shippingReimbursements,
            OtherAdjustments = otherAdjustments,
            NetRevenue = netRevenue,
            DifferenceExplained = differenceExplained,
            UnreconciledAmount = Math.Abs(unreconciled),
            IsFullyReconciled = Math.Abs(unreconciled) < 0.01m,
        };
    }

    private static IReadOnlyList<PlatformTax1099KBreakdownDto> BuildPerPlatformBreakdowns(
        IReadOnlyList<Settlement> settlements,
        Dictionary<MarketplaceAccountId, MarketplaceAccount> accountLookup,
        MarketplaceDateMode dateMode,
        DateOnly startDate,
        DateOnly endDate)
    {
        // Settlements without a known account are skipped, because indexing the lookup would
        // throw. Groups are ordered by the platform enum's underlying value.
        var grouped = settlements
            .Where(s => accountLookup.ContainsKey(s.MarketplaceAccountId))
            .GroupBy(s => accountLookup[s.MarketplaceAccountId].Platform)
            .OrderBy(g => g.Key);

        var result = new List<PlatformTax1099KBreakdownDto>();

        foreach (var group in grouped)
        {
            // Lines are picked per platform group with the same date mode and bounds as the
            // combined list, so one platform's sales here match its share of combined gross.
            var platformLines = SettlementLineHelper.GetLines(group, dateMode, startDate, endDate);

            var gross = platformLines
                .Where(l => l.LineCategory is SettlementLineCategory.Sales)
                .Sum(l => l.Amount.Amount);

            var fees = platformLines
                .Where(l => l.LineCategory is SettlementLineCategory.Fee or SettlementLineCategory.Advertising)
                .Sum(l => Math.Abs(l.Amount.Amount));

            var refunds = platformLines
                .Where(l => l.LineCategory is SettlementLineCategory.Refund)
                .Sum(l => Math.Abs(l.Amount.Amount));

            var taxCollected = platformLines
                .Where(l => l.LineCategory is SettlementLineCategory.Tax)
                .Sum(l => Math.Abs(l.Amount.Amount));

            // Only fees, refunds and tax are deducted here. Shipping, adjustment and unknown lines
            // add nothing to any column in this breakdown.
            var net = gross - fees - refunds - taxCollected;

            // PlatformName is the enum member name from ToString.
            result.Add(new PlatformTax1099KBreakdownDto
            {
                PlatformName = group.Key.ToString(),
                Platform = group.Key,
                Gross1099K = gross,
                Fees = fees,
                Refunds = refunds,
                TaxCollected = taxCollected,
                NetRevenue = net,
            });
        }

        return result;
    }

    /// <summary>
    /// Returns exactly one row, whatever the input. An input with no tax lines gives TotalTax 0.
    /// </summary>
    private static IReadOnlyList<SalesTaxSummaryDto> BuildSalesTaxSummary(
        IReadOnlyList<SettlementLine> lines)
    {
        var taxLines = lines
            .Where(l => l.LineCategory is SettlementLineCategory.Tax)
            .ToList();

        // Tax amounts are summed as absolute values, matching SalesTaxCollectedByPlatform in the
        // combined totals.
        var totalTax = taxLines.Sum(l => Math.Abs(l.Amount.Amount));

        // Tax lines don't have per-state breakdown in the current model,
        // so we return a single aggregate row with null state.
        return
        [
            new SalesTaxSummaryDto
            {
                // The per-platform tax columns are fixed at zero, so only TotalTax carries a
                // value, and HasStateDetail is false to show the row is not split by state.
                State = null,
                AmazonTax = 0m,
                ShopifyTax = 0m,
                EtsyTax = 0m,
                EBayTax = 0m,
                TotalTax = totalTax,
                HasStateDetail = false,
            },
        ];
    }

    private static IReadOnlyList<ScheduleCLineDto> BuildScheduleCLines(
        IReadOnlyList<SettlementLine> lines,
        TaxReconciliation1099KDto combined)
    {
        // Only advertising fees are counted here. Line 10 therefore receives platform fees alone
        // (combined fees minus this amount), and this amount is reported on Line 27a.
        var adShareFees = lines
            .Where(l => l.LineCategory is SettlementLineCategory.Advertising)
            .Sum(l => Math.Abs(l.Amount.Amount));

        return
        [
            new ScheduleCLineDto
            {
                ScheduleCLine = "Line 1",
                Description = "Gross receipts or sales",
                Amount = combined.GrossSales,
            },
            new ScheduleCLineDto
            {
                ScheduleCLine = "Line 2",
                Description = "Returns and allowances",
                Amount = combined.RefundsIssued,
            },
            new ScheduleCLineDto
            {
                ScheduleCLine = "Line 10",
                Description = "Commissions and fees",
                Amount = combined.MarketplaceFees - adShareFees,
            },
            new ScheduleCLineDto
            {
                ScheduleCLine = "Line 22",
                Description = "Supplies",
                Amount = 0m,
            },
            new ScheduleCLineDto
            {
                ScheduleCLine = "Line 27a",
                Description = "Other expenses (advertising)",
                Amount = adShareFees,
            },
            new ScheduleCLineDto
            {
                ScheduleCLine = "Line 27b",
                Description = "Other expenses (shipping)",
                Amount = combined.ShippingReimbursements,
            },
            new ScheduleCLineDto
            {
                ScheduleCLine = "Line 31",
                Description = "Net profit (or loss)",
                Amount = combined.NetRevenue,
            },
        ];
    }
}
