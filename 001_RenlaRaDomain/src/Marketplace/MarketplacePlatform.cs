/*
 * Supported selling platforms, each pinned to an explicit number so stored values survive
 * reordering.
 */
namespace RenlaRa.Domain.Marketplace;

public enum MarketplacePlatform
{
    Amazon = 0,
    Shopify = 1,
    Etsy = 2,
    EBay = 3,
    Walmart = 4,
    TikTokShop = 5
}
