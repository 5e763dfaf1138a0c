/*
 * Builds a per-SKU profitability report from settlement lines in a date range. Handle fills in
 * default dates, loads settlements with their lines for one account or all accounts, groups lines
 * by SKU and turns each group into a row through BuildProductProfits and BuildSingleProduct.
 * Revenue share needs the grand total of gross sales, so it is set in a second pass before rows
 * are sorted by net profit. BuildTotalRow then sums the rows into a TOTAL row.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Services;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetProductProfitabilityReport;

public class GetProductProfitabilityReportQueryHandler
    : IRequestHandler<GetProductProfitabilityReportQuery, ProductProfitabilityReportDto>
{
    private readonly ISettlementRepository _settlementRepository;

    public GetProductProfitabilityReportQueryHandler(ISettlementRepository settlementRepository)
    {
        _settlementRepository = settlementRepository;
    }

    public async Task<ProductProfitabilityReportDto> Handle(
        GetProductProfitabilityReportQuery request,
        CancellationToken cancellationToken)
    {
        // Each bound defaults on its own: a missing start becomes today minus eleven months and a
        // missing end becomes today, so a caller may give just one.
        var startDate = request.StartDate ?? DateOnly.FromDateTime(DateTime.Today).AddMonths(-11);
        var endDate = request.EndDate ?? DateOnly.FromDateTime(DateTime.Today);

        IEnumerable<Settlement> settlements;

        // An account id limits loading to that account; otherwise every account's settlements in
        // the range are read. Both calls request lines, which all steps below depend on.
        if (request.MarketplaceAccountId.HasValue)
        {
            var accountId = new MarketplaceAccountId(request.MarketplaceAccountId.Value);
            settlements = await _settlementRepository.GetByDateRangeAsync(
                accountId, startDate, endDate, includeLines: true, cancellationToken);
        }
        else
        {
            settlements = await _settlementRepository.GetAllByDateRangeAsync(
                startDate, endDate, includeLines: true, cancellationToken);
        }

        // Flatten all settlement lines across all settlements
        var allLines = settlements
            .SelectMany(s => s.Lines)
            .ToList();

        // Group lines by SKU
        var linesBySku = allLines
            .GroupBy(l => l.Sku ?? "(No SKU)")
            .ToList();

        // Calculate total gross sales for revenue share
        var products = BuildProductProfits(linesBySku);
        // Revenue share can only be set once every row exists. When the total is zero or negative,
        // each share is 0. For example, gross sales of 300 and 100 give shares of 75 and 25.
        var totalGrossSales = products.Sum(p => p.GrossSales);

        // Set revenue share on each product
        products = products
            .Select(p => p with { RevenueShare = totalGrossSales > 0 ? (p.GrossSales / totalGrossSales) * 100 : 0 })
            .OrderByDescending(p => p.NetProfit)
            .ToList();

        // Null SKUs were grouped under "(No SKU)", so HasSkuData is false when that is the only
        // group or there are no rows.
        var total = BuildTotalRow(products, totalGrossSales);

        // Check if SKU data is available
        var hasSkuData = products.Any(p => p.Sku != "(No SKU)");

        // A net profit of exactly zero counts as unprofitable, so the profitable and unprofitable
        // counts always add up to TotalProducts.
        return new ProductProfitabilityReportDto
        {
            Products = products,
            Total = total,
            TotalProducts = products.Count,
            ProfitableProducts = products.Count(p => p.NetProfit > 0),
            UnprofitableProducts = products.Count(p => p.NetProfit <= 0),
            HasSkuData = hasSkuData,
            StartDate = startDate,
            EndDate = endDate
        };
    }

    /// <summary>
    /// One row per group, in arrival order; GroupBy keeps each SKU's first-appearance order, which
    /// Handle later replaces with the net-profit sort.
    /// </summary>
    internal static List<ProductProfitDto> BuildProductProfits(
        IReadOnlyList<IGrouping<string, SettlementLine>> linesBySku)
    {
        var products = new List<ProductProfitDto>();

        foreach (var group in linesBySku)
        {
            var sku = group.Key;
            var lines = group.ToList();

            var product = BuildSingleProduct(sku, lines);
            products.Add(product);
        }

        return products;
    }

    /// <summary>
    /// Only Sales, Refund, Fee and Advertising lines feed the money columns, while lines of any
    /// category count toward orders through their OrderId. For example, sales 100, a refund line of
    /// -20 taken as 20, and classifier fees of 30 give a net profit of 50 and a margin of 50%.
    /// </summary>
    internal static ProductProfitDto BuildSingleProduct(
        string sku,
        IReadOnlyList<SettlementLine> lines)
    {
        // Gross sales: sum of Sales category lines
        var grossSales = lines
            .Where(l => l.LineCategory == SettlementLineCategory.Sales)
            .Sum(l => l.Amount.Amount);

        // Refunds: sum of absolute values of Refund category lines
        var refunds = lines
            .Where(l => l.LineCategory == SettlementLineCategory.Refund)
            .Sum(l => Math.Abs(l.Amount.Amount));

        // Fees: use FeeClassifier to break down Fee + Advertising lines
        var feeLines = lines.Where(l => l.LineCategory == SettlementLineCategory.Fee);
        // Advertising lines are passed separately to the classifier; storage fees are folded into
        // OtherFees on the DTO.
        var storageLines = lines.Where(l => l.LineCategory == SettlementLineCategory.Advertising);
        // Net profit uses the classifier's TotalFees as returned, so its sign and grouping decide
        // how fees reduce profit.
        var breakdown = FeeClassifier.ClassifyFees(feeLines, storageLines);

        var totalFees = breakdown.TotalFees;

        // Net profit = gross sales - total fees - refunds
        var netProfit = grossSales - totalFees - refunds;

        // Margin percentage
        var marginPercent = grossSales > 0 ? (netProfit / grossSales) * 100 : 0;

        // Order counting: unique OrderIds for total, refund-specific OrderIds for rate
        var uniqueOrderIds = lines
            .Where(l => !string.IsNullOrWhiteSpace(l.OrderId))
            .Select(l => l.OrderId!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Both order sets come from this SKU's lines and are deduplicated case-insensitively, so
        // refund orders are a subset of all orders and the rate stays between 0 and 100.
        var refundOrderIds = lines
            .Where(l => l.LineCategory == SettlementLineCategory.Refund &&
                        !string.IsNullOrWhiteSpace(l.OrderId))
            .Select(l => l.OrderId!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var orderCount = uniqueOrderIds.Count;
        var refundOrderCount = refundOrderIds.Count;
        // The decimal cast keeps the fraction: 2 refunded of 10 orders gives 20, where integer
        // division would give 0.
        var refundRate = orderCount > 0 ? (decimal)refundOrderCount / orderCount * 100 : 0;

        // Platform
        var platform = lines
            .Select(l => l.Marketplace)
            .FirstOrDefault(m => !string.IsNullOrWhiteSpace(m));

        // Platform is the first non-blank Marketplace value in line order, or null when no line
        // has one.
        return new ProductProfitDto
        {
            Sku = sku,
            Platform = platform,
            OrderCount = orderCount,
            RefundOrderCount = refundOrderCount,
            GrossSales = grossSales,
            ReferralFees = breakdown.ReferralFees,
            FulfillmentFees = breakdown.FulfillmentFees,
            AdvertisingFees = breakdown.AdvertisingFees,
            OtherFees = breakdown.OtherFees + breakdown.StorageFees,
            TotalFees = totalFees,
            Refunds = refunds,
            RefundRate = refundRate,
            NetProfit = netProfit,
            MarginPercent = marginPercent,
            RevenueShare = 0 // Set later after total gross sales are known
        };
    }

    /// <summary>
    /// Adds the product rows into a TOTAL row whose revenue share is fixed at 100 and whose
    /// Platform stays unset.
    /// </summary>
    internal static ProductProfitDto BuildTotalRow(
        IReadOnlyList<ProductProfitDto> products,
        decimal totalGrossSales)
    {
        // No settlement lines in the range means no products, and the report still gets a TOTAL
        // row of zeros.
        if (products.Count == 0)
        {
            return new ProductProfitDto
            {
                Sku = "TOTAL",
                OrderCount = 0,
                GrossSales = 0,
                ReferralFees = 0,
                FulfillmentFees = 0,
                AdvertisingFees = 0,
                OtherFees = 0,
                TotalFees = 0,
                Refunds = 0,
                RefundRate = 0,
                NetProfit = 0,
                MarginPercent = 0,
                RevenueShare = 100
            };
        }

        var grossSales = products.Sum(p => p.GrossSales);
        var referralFees = products.Sum(p => p.ReferralFees);
        var fulfillmentFees = products.Sum(p => p.FulfillmentFees);
        var advertisingFees = products.Sum(p => p.AdvertisingFees);
        var otherFees = products.Sum(p => p.OtherFees);
        var totalFees = products.Sum(p => p.TotalFees);
        var refunds = products.Sum(p => p.Refunds);
        // Order counts are summed per SKU, so an order containing two SKUs is counted twice here.
        var orderCount = products.Sum(p => p.OrderCount);
        var netProfit = products.Sum(p => p.NetProfit);

        // Margin and refund rate are recomputed from the summed figures, not averaged. Rows with
        // sales 100 and net 50, and sales 300 and net 30, give 80 / 400 = 20%, not 30%.
        var marginPercent = grossSales > 0 ? (netProfit / grossSales) * 100 : 0;
        var refundOrderCount = products.Sum(p => p.RefundOrderCount);
        var refundRate = orderCount > 0 ? (decimal)refundOrderCount / orderCount * 100 : 0;

        return new ProductProfitDto
        {
            Sku = "TOTAL",
            OrderCount = orderCount,
            GrossSales = grossSales,
            ReferralFees = referralFees,
            FulfillmentFees = fulfillmentFees,
            AdvertisingFees = advertisingFees,
            OtherFees = otherFees,
            TotalFees = totalFees,
            Refunds = refunds,
            RefundRate = refundRate,
            NetProfit = netProfit,
            MarginPercent = marginPercent,
            RevenueShare = 100
        };
    }
}
