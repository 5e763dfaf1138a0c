namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// The names the monthly comparison report's grid and month-over-month list bind.
/// </summary>
public partial record MonthlySnapshotDto
{
    public decimal TotalGross => GrossSales;
    public decimal TotalRefunds => Refunds;
    public decimal TotalShipping => ShippingCosts;
    public decimal Margin => MarginPercent;
    public int Orders => OrderCount;
    public int Settlements => SettlementCount;
    public decimal? GrossDeltaPercent => GrossSalesDeltaPercent;
    /// <summary>Percentage points, as MarginDelta.</summary>
    public decimal? MarginDeltaPercent => MarginDelta;
}
