using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

/// <summary>Strongly-typed identifier for <see cref="MarketplaceAccount"/>.</summary>
public record MarketplaceAccountId(Guid Value) : GuidStronglyTypedId(Value)
{
    /// <summary>
    /// Creates a new random marketplace account identifier.
    /// </summary>
    /// <returns>A new <see cref="MarketplaceAccountId"/> instance.</returns>
    public static MarketplaceAccountId New() => new(Guid.NewGuid());

    /// <summary>
    /// Gets an empty marketplace account identifier.
    /// </summary>
    public static MarketplaceAccountId Empty => new(Guid.Empty);

    /// <summary>
    /// Creates a marketplace account identifier from an existing GUID.
    /// </summary>
    /// <param name="value">The GUID value.</param>
    /// <returns>A new <see cref="MarketplaceAccountId"/> instance.</returns>
    public static MarketplaceAccountId From(Guid value) => new(value);
}
