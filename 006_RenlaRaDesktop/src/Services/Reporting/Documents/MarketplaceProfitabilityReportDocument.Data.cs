/*
 * Defines plain data holders for a marketplace profitability report: an overall record carrying
 * period totals, per-channel breakdowns, waterfall steps and Schedule C line summaries. All
 * properties are init-only, so each record is filled once at construction and these types never
 * change it afterwards. No value here is derived from another, so totals, margins and running
 * totals must already agree with each other when a builder supplies them.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class MarketplaceProfitabilityReportData
{
    public string Title { get; init; } = "Marketplace Profitability";
    public string PeriodLabel { get; init; } = string.Empty;

    public decimal TotalGross { get; init; }
    public decimal TotalFees { get; init; }
    public decimal TotalReturns { get; init; }
    public decimal TotalNetProfit { get; init; }
    public decimal TotalMarginPercent { get; init; }

    /// <summary>
    /// Collections start as empty lists rather than null, so consumers can iterate or count them
    /// without a null check when a builder sets nothing.
    /// </summary>
    public List<MarketplaceChannelData> Channels { get; init; } = new();
    public List<WaterfallStepData> WaterfallSteps { get; init; } = new();
    public List<ScheduleCLineSummaryData> ScheduleCLines { get; init; } = new();
    public decimal ScheduleCTotalIncome { get; init; }
    public decimal ScheduleCTotalExpenses { get; init; }
    public decimal ScheduleCNetBusinessIncome { get; init; }
}

public class MarketplaceChannelData
{
    public string ChannelName { get; init; } = string.Empty;
    public decimal GrossSales { get; init; }
    public decimal ReferralFees { get; init; }
    public decimal FulfillmentFees { get; init; }
    public decimal AdvertisingFees { get; init; }
    public decimal StorageFees { get; init; }
    public decimal OtherFees { get; init; }
    public decimal Returns { get; init; }
    public decimal NetProfit { get; init; }
    public decimal MarginPercent { get; init; }
}

public class WaterfallStepData
{
    public string Label { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public decimal RunningTotal { get; init; }
    public decimal PercentOfGross { get; init; }
}

public class ScheduleCLineSummaryData
{
    public string ScheduleCLine { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public decimal Amount { get; init; }
}
