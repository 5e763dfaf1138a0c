namespace RenlaRa.Application.Marketplace.DTOs
{
    public partial record ReturnImpactDto(
        string PlatformName,
        int TotalOrders,
        int ReturnedOrders,
        decimal ReturnRate,
        decimal LostReferralFees,
        decimal LostFulfillmentCost,
        decimal AdvertisingSpendOnReturned,
        decimal TotalLossImpact,
        decimal EffectiveMarginAfterReturns);
}
