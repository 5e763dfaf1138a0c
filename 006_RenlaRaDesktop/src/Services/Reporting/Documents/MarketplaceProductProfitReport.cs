/*
 * Holds the values for the product profitability PDF: a report-level object with title, period,
 * summary counts and total net profit, plus a list of per-product rows. The optional Total row
 * shares the per-product row type.
 */
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>View-model for the product profitability PDF.</summary>
public class MarketplaceProductProfitReportData
{
    /// <summary>
    /// Used when nothing else is set; PeriodLabel defaults to empty rather than null.
    /// </summary>
    public string Title { get; init; } = "Product Profitability";
    public string PeriodLabel { get; init; } = string.Empty;

    /// <summary>One row per product.</summary>
    public List<ProductProfitPdfItem> Products { get; init; } = [];

    public int TotalProducts { get; init; }
    public int ProfitableProducts { get; init; }
    public int UnprofitableProducts { get; init; }
    public bool HasSkuData { get; init; }
    public decimal TotalNetProfit { get; init; }
    /// <summary>
    /// Reuses the per-product shape, so a total carries the same fee, refund and margin columns;
    /// null when not set.
    /// </summary>
    public ProductProfitPdfItem? Total { get; init; }
}

/// <summary>
/// All properties are init-only, so a row is fixed once built.
/// </summary>
public class ProductProfitPdfItem
{
    public string Sku { get; init; } = string.Empty;
    public string Platform { get; init; }
    public int OrderCount { get; init; }
    public int RefundOrderCount { get; init; }
    public decimal GrossSales { get; init; }
    public decimal ReferralFees { get; init; }
    public decimal FulfillmentFees { get; init; }
    public decimal AdvertisingFees { get; init; }
    public decimal OtherFees { get; init; }
    public decimal TotalFees { get; init; }
    public decimal Refunds { get; init; }
    public decimal RefundRate { get; init; }
    public decimal NetProfit { get; init; }
    public decimal MarginPercent { get; init; }
    public decimal RevenueShare { get; init; }
}
