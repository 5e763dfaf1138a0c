/*
 * Bundles the report sections: waterfall steps, per-channel rows with a separate Total row, return
 * impact and per-SKU results.
 */
namespace RenlaRa.Application.Marketplace.DTOs
{
    public record ProfitabilityReportDto(
        IReadOnlyList<WaterfallStepDto> WaterfallSteps,
        IReadOnlyList<ChannelProfitabilityDto> Channels,
        ChannelProfitabilityDto Total,
        IReadOnlyList<ReturnImpactDto> ReturnImpact,
        IReadOnlyList<SkuProfitabilityDto> SkuProfitability);
}
