using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

/// <summary>
/// Tracks the estimated COGS (cost of goods sold) per unit for each product SKU
/// listed on a particular marketplace.
/// Used for gross margin reporting when marketplace settlements don't include cost data.
/// </summary>
public class MarketplaceProductCost : AggregateRoot<MarketplaceProductCostId>
{
    /// <summary>The seller's unique product identifier (SKU / listing ID).</summary>
    public string Sku { get; private set; } = string.Empty;

    /// <summary>The marketplace platform this cost record applies to (e.g. Amazon, Etsy).</summary>
    public MarketplacePlatform Platform { get; private set; }

    /// <summary>Human-readable product name (optional — used in reporting).</summary>
    public string? ProductName { get; private set; }

    /// <summary>
    /// Estimated cost of goods sold per unit in the marketplace's currency.
    /// </summary>
    public Money CostPerUnit { get; private set; } = null!;

    private MarketplaceProductCost() { } // EF Core

    private MarketplaceProductCost(MarketplaceProductCostId id) : base(id) { }

    public static MarketplaceProductCost Create(
        string sku,
        MarketplacePlatform platform,
        Money costPerUnit,
        string? productName = null)
    {
        // The SKU must be non-blank; nothing here enforces that costPerUnit shares any settlement
        // currency.
        Guard.NotNullOrWhiteSpace(sku, nameof(sku));
        Guard.NotNull(costPerUnit, nameof(costPerUnit));

        return new MarketplaceProductCost(MarketplaceProductCostId.New())
        {
            Sku = sku,
            Platform = platform,
            CostPerUnit = costPerUnit,
            ProductName = productName
        };
    }

    /// <summary>Updates the per-unit COGS estimate.</summary>
    public void UpdateCost(Money newCostPerUnit)
    {
        Guard.NotNull(newCostPerUnit, nameof(newCostPerUnit));
        // Replaces the estimate outright; no history of earlier costs is kept on this record.
        CostPerUnit = newCostPerUnit;
        IncrementVersion();
    }

    /// <summary>Updates the product name label.</summary>
    public void UpdateProductName(string? productName)
    {
        // Null is accepted and clears the label.
        ProductName = productName;
        IncrementVersion();
    }
}
