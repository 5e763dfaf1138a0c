using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

/// <summary>Strongly-typed identifier for <see cref="Settlement"/>.</summary>
public record SettlementId(Guid Value) : GuidStronglyTypedId(Value)
{
    /// <summary>
    /// Creates a new random settlement identifier.
    /// </summary>
    /// <returns>A new <see cref="SettlementId"/> instance.</returns>
    public static SettlementId New() => new(Guid.NewGuid());

    /// <summary>
    /// Gets an empty settlement identifier.
    /// </summary>
    public static SettlementId Empty => new(Guid.Empty);

    /// <summary>
    /// Creates a settlement identifier from an existing GUID.
    /// </summary>
    /// <param name="value">The GUID value.</param>
    /// <returns>A new <see cref="SettlementId"/> instance.</returns>
    public static SettlementId From(Guid value) => new(value);
}
