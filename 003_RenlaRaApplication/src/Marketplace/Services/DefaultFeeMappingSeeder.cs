/*
 * Creates the built-in fee-to-category mappings for one platform. SeedAsync does nothing when the
 * repository already holds any system-default mapping for that platform. Otherwise it walks that
 * platform's static definition table, looks up each target category by name and adds a default
 * FeeMapping carrying the category id and line category. Definitions whose category is not found
 * are skipped, so the result depends on which categories exist at call time. Platforms without a
 * table seed nothing.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

public class DefaultFeeMappingSeeder : IDefaultFeeMappingSeeder
{
    private readonly IFeeMappingRepository _feeMappingRepository;
    private readonly ICategoryRepository _categoryRepository;

    public DefaultFeeMappingSeeder(IFeeMappingRepository feeMappingRepository, ICategoryRepository categoryRepository)
    {
        _feeMappingRepository = feeMappingRepository;
        _categoryRepository = categoryRepository;
    }

    /// <summary>
    /// The guard is all-or-nothing: once even one default exists, later calls add none of the
    /// missing definitions, such as those skipped earlier for an absent category.
    /// </summary>
    public async Task SeedAsync(MarketplacePlatform platform, CancellationToken ct = default)
    {
        var existing = await _feeMappingRepository.GetByPlatformAsync(platform, ct);
        var hasDefaults = existing.Any(m => m.IsSystemDefault);
        if (hasDefaults) return;

        var defs = GetDefinitions(platform);

        foreach (var def in defs)
        {
            // One category lookup runs per definition, and mappings are added in array order, each
            // as a separate repository call.
            var category = await _categoryRepository.GetByNameAsync(def.CategoryName, ct);
            if (category == null) continue;

            var mapping = FeeMapping.CreateDefault(
                def.FeeName,
                category.Id,
                def.LineCategory,
                platform,
                def.Description);

            await _feeMappingRepository.AddAsync(mapping, ct);
        }
    }

    /// <summary>
    /// Unmatched platforms get an empty list, so SeedAsync returns normally without adding
    /// anything.
    /// </summary>
    private static IReadOnlyList<FeeMappingDefinition> GetDefinitions(MarketplacePlatform platform) =>
        platform switch
        {
            MarketplacePlatform.Amazon => AmazonDefaults,
            MarketplacePlatform.Shopify => ShopifyDefaults,
            MarketplacePlatform.Etsy => EtsyDefaults,
            MarketplacePlatform.EBay => EbayDefaults,
            MarketplacePlatform.Walmart => WalmartDefaults,
            MarketplacePlatform.TikTokShop => TikTokShopDefaults,
            _ => []
        };

    /// <summary>
    /// FeeName and Description go onto the mapping unchanged; CategoryName is used only to find the
    /// category id, and LineCategory sets the mapping's settlement line category.
    /// </summary>
    private record FeeMappingDefinition(
        string FeeName,
        string CategoryName,
        SettlementLineCategory LineCategory,
        string? Description = null);

    /// <summary>
    /// Several fee names can share one category; Commission and RefundCommission both resolve to
    /// "Referral Fees".
    /// </summary>
    private static readonly FeeMappingDefinition[] AmazonDefaults =
    [
        new("FBAPerUnitFulfillmentFee", "Fulfillment Fees", SettlementLineCategory.Fee, "Amazon FBA per-unit fulfillment fee"),
        new("Commission", "Referral Fees", SettlementLineCategory.Fee, "Amazon referral fee (commission)"),
        new("RefundCommission", "Referral Fees", SettlementLineCategory.Fee, "Amazon refund commission reversal"),
        new("ShippingChargeback", "Shipping", SettlementLineCategory.Fee, "Amazon shipping chargeback"),
        new("Principal", "Sales Revenue", SettlementLineCategory.Sales, "Product sale principal amount"),
        new("PromotionalRebates", "Advertising", SettlementLineCategory.Advertising, "Amazon promotional rebates"),
        new("StorageFee", "Storage Fees", SettlementLineCategory.Fee, "Amazon FBA storage fee"),
    ];

    private static readonly FeeMappingDefinition[] ShopifyDefaults =
    [
        new("Principal", "Sales Revenue", SettlementLineCategory.Sales, "Shopify order sale amount"),
        new("Refund", "Returns & Allowances", SettlementLineCategory.Refund, "Shopify order refund"),
        new("Processing Fee", "Processing Fees", SettlementLineCategory.Fee, "Shopify payment processing fee"),
        new("Adjustment", "Adjustments", SettlementLineCategory.Adjustment, "Shopify payout adjustment"),
    ];

    /// <summary>
    /// These fee names are lowercase, unlike the other platforms' tables, and are stored exactly as
    /// written.
    /// </summary>
    private static readonly FeeMappingDefinition[] EtsyDefaults =
    [
        new("sale", "Sales Revenue", SettlementLineCategory.Sales, "Etsy item sale"),
        new("fee", "Marketplace Fees", SettlementLineCategory.Fee, "Etsy marketplace fee"),
        new("tax", "Tax Collected", SettlementLineCategory.Tax, "Etsy tax collected"),
        new("refund", "Returns & Allowances", SettlementLineCategory.Refund, "Etsy order refund"),
        new("listing", "Listing Fees", SettlementLineCategory.Fee, "Etsy listing fee"),
    ];

    private static readonly FeeMappingDefinition[] EbayDefaults =
    [
        new("Sale", "Sales Revenue", SettlementLineCategory.Sales, "eBay item sale"),
        new("Shipping", "Shipping Income", SettlementLineCategory.Sales, "eBay shipping income"),
        new("Fee", "Marketplace Fees", SettlementLineCategory.Fee, "eBay marketplace fee"),
        new("Refund", "Returns & Allowances", SettlementLineCategory.Refund, "eBay order refund"),
    ];

    /// <summary>
    /// All three fee names resolve to the same category.
    /// </summary>
    private static readonly FeeMappingDefinition[] WalmartDefaults =
    [
        new("Referral fee", "Bank Fees", SettlementLineCategory.Fee, "Walmart referral fee"),
        new("WFS fulfillment fee", "Bank Fees", SettlementLineCategory.Fee, "Walmart Fulfillment Services fee"),
        new("WFS storage fee", "Bank Fees", SettlementLineCategory.Fee, "Walmart Fulfillment Services storage fee"),
    ];

    /// <summary>
    /// As with the table above, every fee name here resolves to the same category.
    /// </summary>
    private static readonly FeeMappingDefinition[] TikTokShopDefaults =
    [
        new("Platform commission", "Bank Fees", SettlementLineCategory.Fee, "TikTok Shop platform commission"),
        new("Processing fee", "Bank Fees", SettlementLineCategory.Fee, "TikTok Shop payment processing fee"),
        new("Affiliate commission", "Bank Fees", SettlementLineCategory.Fee, "TikTok Shop affiliate commission"),
    ];
}
