/*
 * Per-channel figures as an immutable record. TotalFees, NetProfit and MarginPercent are taken as
 * given rather than summed from the fee columns.
 */
namespace RenlaRa.Application.Marketplace.DTOs
{
    public record ChannelProfitabilityDto(
        string ChannelName,
        decimal GrossSales,
        decimal ReferralFees,
        decimal FulfillmentFees,
        decimal AdvertisingFees,
        decimal StorageFees,
        decimal OtherFees,
        decimal Returns,
        decimal TotalFees,
        decimal NetProfit,
        decimal MarginPercent)
    {
        /// <summary>
        /// Redeclaring these three without an init accessor makes them read-only after
        /// construction, so a with-expression cannot change them while the other members can.
        /// </summary>
        public decimal TotalFees { get; } = TotalFees;
        public decimal NetProfit { get; } = NetProfit;
        public decimal MarginPercent { get; } = MarginPercent;
    }
}
