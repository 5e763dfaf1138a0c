using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>Data row for the product cost entry grid — one product per row.</summary>
public record ProductCostEntryDto
{
    /// <summary>The product SKU identifier.</summary>
    public required string Sku { get; init; } = string.Empty;

    /// <summary>The product display name, or null if not captured.</summary>
    public string? ProductName { get; init; }

    /// <summary>The marketplace platform the product belongs to.</summary>
    public MarketplacePlatform Platform { get; init; }

    /// <summary>Units sold in the selected period (for display context).</summary>
    public int UnitsSold { get; init; }

    /// <summary>Existing cost per unit, or null if not yet entered.</summary>
    public decimal? CurrentCostPerUnit { get; init; }

    /// <summary>The existing ProductCost record ID, or null if none exists.</summary>
    public Guid? ExistingCostId { get; init; }
}

/// <summary>A single product cost update row sent to the save endpoint.</summary>
public record ProductCostUpdateDto
{
    /// <summary>The product SKU to update.</summary>
    public required string Sku { get; init; } = string.Empty;

    /// <summary>The marketplace platform.</summary>
    public required MarketplacePlatform Platform { get; init; }

    /// <summary>The cost per unit to set (must be non-negative).</summary>
    public required decimal CostPerUnit { get; init; }

    /// <summary>The product name captured from the marketplace file, or null if not available.</summary>
    public string? ProductName { get; init; }
}
