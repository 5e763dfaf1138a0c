/*
 * Holds a profitability report. Each channel record stores its sales, COGS and cost lines and
 * computes margin, fee total, net profit and margin percent when read. The report groups the
 * channels with a total row, a fee waterfall and its date range.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

public record ChannelProfitabilityDto
{
    public string ChannelName { get; init; }
    public MarketplacePlatform? Platform { get; init; }
    public decimal GrossSales { get; init; }
    public decimal Cogs { get; init; }
    public decimal GrossMargin => GrossSales - Cogs;
    public decimal ReferralFees { get; init; }
    public decimal FulfillmentFees { get; init; }
    public decimal AdvertisingFees { get; init; }
    public decimal StorageFees { get; init; }
    public decimal OtherFees { get; init; }
    public decimal TotalFees => ReferralFees + FulfillmentFees + AdvertisingFees + StorageFees + OtherFees;
    public decimal ShippingCosts { get; init; }
    public decimal Returns { get; init; }
    public decimal NetProfit => GrossSales - Cogs - TotalFees - ShippingCosts - Returns;
    /// <summary>
    /// Zero or negative sales give 0 rather than a division by zero; for example, sales of 200 with
    /// net profit of 30 give 15.
    /// </summary>
    public decimal MarginPercent => GrossSales > 0 ? (NetProfit / GrossSales) * 100m : 0m;
}

public record ProfitabilityReportDto
{
    public IReadOnlyList<ChannelProfitabilityDto> Channels { get; init; } = Array.Empty<ChannelProfitabilityDto>();
    public ChannelProfitabilityDto Total { get; init; }
    public FeeWaterfallDto Waterfall { get; init; }
    public DateOnly StartDate { get; init; }
    public DateOnly EndDate { get; init; }
}

public record FeeWaterfallDto
{
    public IReadOnlyList<WaterfallStepDto> Steps { get; init; } = Array.Empty<WaterfallStepDto>();
}
