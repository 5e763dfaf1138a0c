using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs
{
    public partial record SkuProfitabilityDto(
        string Sku,
        MarketplacePlatform? Platform,
        int UnitsSold,
        decimal Revenue,
        decimal Fees,
        decimal? TotalCogs,
        decimal NetProfit,
        decimal ProfitPerUnit);
}
