namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// The names the fee trends report's monthly grid and month-over-month list bind.
/// </summary>
public partial record MonthlyFeeTrendDto
{
    public string MonthName => Label;
    public decimal ReferralFee => ReferralFees;
    public decimal FulfillmentFee => FulfillmentFees;
    public decimal AdvertisingFee => AdvertisingFees;
    public decimal StorageFee => StorageFees;
    public decimal OverallFeePercentage => FeePercentOfGross;
    public decimal ProfitMargin => MarginPercent;
    public decimal? MoMDeltaTotalFeesPercent => TotalFeesDeltaPercent;
    public decimal? MoMDeltaFeePercent => FeePercentDelta;
}
