/*
 * Init-only data classes that hold the figures for a marketplace tax center report. The top-level
 * object carries a period label, an optional reconciliation, and lists broken down by platform, by
 * state and by Schedule C line. The lists start empty and most strings start as empty text, so a
 * partly filled report still has usable defaults.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class MarketplaceTaxCenterReportData
{
    public string Title { get; init; } = "Marketplace Tax Center";
    public string PeriodLabel { get; init; } = string.Empty;
    /// <summary>
    /// Reconciliation is nullable, so code that reads this object must handle a report that has no
    /// reconciliation block.
    /// </summary>
    public TaxReconciliationData? Reconciliation { get; init; }
    public List<PlatformTaxBreakdownData> PlatformBreakdowns { get; init; } = new();
    public List<SalesTaxStateData> SalesTaxByState { get; init; } = new();
    public List<TaxCenterScheduleCLineData> ScheduleCLines { get; init; } = new();
}

public class TaxReconciliationData
{
    public decimal GrossSales { get; init; }
    public decimal MarketplaceFees { get; init; }
    public decimal RefundsIssued { get; init; }
    public decimal SalesTaxCollectedByPlatform { get; init; }
    public decimal ShippingReimbursements { get; init; }
    public decimal OtherAdjustments { get; init; }
    public decimal NetRevenue { get; init; }
    public decimal DifferenceExplained { get; init; }
    public decimal UnreconciledAmount { get; init; }
}

public class PlatformTaxBreakdownData
{
    public string PlatformName { get; init; } = string.Empty;
    public decimal Gross1099K { get; init; }
    public decimal Fees { get; init; }
    public decimal Refunds { get; init; }
    public decimal TaxCollected { get; init; }
    public decimal NetRevenue { get; init; }
}

public class SalesTaxStateData
{
    /// <summary>
    /// Unlike the other strings in these classes, State has no default and stays null unless it is
    /// set.
    /// </summary>
    public string State { get; init; }
    public decimal AmazonTax { get; init; }
    public decimal ShopifyTax { get; init; }
    public decimal EtsyTax { get; init; }
    public decimal EBayTax { get; init; }
    /// <summary>
    /// TotalTax is stored as given, not computed from the four per-platform columns, so it matches
    /// them only if the producer keeps them consistent.
    /// </summary>
    public decimal TotalTax { get; init; }
}

public class TaxCenterScheduleCLineData
{
    public string ScheduleCLine { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public decimal Amount { get; init; }
}
