using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

/// <summary>Strongly-typed identifier for <see cref="MarketplaceProductCost"/>.</summary>
public record MarketplaceProductCostId(Guid Value) : GuidStronglyTypedId(Value)
{
    /// <summary>
    /// Creates a new random marketplace product cost identifier.
    /// </summary>
    /// <returns>A new <see cref="MarketplaceProductCostId"/> instance.</returns>
    public static MarketplaceProductCostId New() => new(Guid.NewGuid());

    /// <summary>
    /// Gets an empty marketplace product cost identifier.
    /// </summary>
    public static MarketplaceProductCostId Empty => new(Guid.Empty);

    /// <summary>
    /// Creates a marketplace product cost identifier from an existing GUID.
    /// </summary>
    /// <param name="value">The GUID value.</param>
    /// <returns>A new <see cref="MarketplaceProductCostId"/> instance.</returns>
    public static MarketplaceProductCostId From(Guid value) => new(value);
}
