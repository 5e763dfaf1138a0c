/*
 * Immutable report shapes for per-product profitability: a report record holds per-product rows, a
 * Total row of the same row type, summary counts and the date range covered.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// Per-product profitability breakdown.
/// </summary>
public record ProductProfitabilityReportDto
{
    /// <summary>
    /// Defaults to an empty array, so a report built without products enumerates as empty instead
    /// of null.
    /// </summary>
    public IReadOnlyList<ProductProfitDto> Products { get; init; } = Array.Empty<ProductProfitDto>();
    /// <summary>
    /// The null! default only silences the compiler; whoever builds the report must set it.
    /// </summary>
    public ProductProfitDto Total { get; init; } = null!;
    public int TotalProducts { get; init; }
    public int ProfitableProducts { get; init; }
    public int UnprofitableProducts { get; init; }
    public bool HasSkuData { get; init; }
    public DateOnly StartDate { get; init; }
    public DateOnly EndDate { get; init; }
}

public record ProductProfitDto
{
    /// <summary>
    /// Sku and Platform also default to null!, so an unset row holds nulls despite the non-nullable
    /// types.
    /// </summary>
    public string Sku { get; init; } = null!;
    public string Platform { get; init; } = null!;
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
