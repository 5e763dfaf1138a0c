/*
 * Wraps a Guid as the typed identifier for FeeMapping, so these ids cannot be mixed up with other
 * aggregates' Guid ids.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

/// <summary>Strongly-typed identifier for the <see cref="FeeMapping"/> aggregate.</summary>
public record FeeMappingId : GuidStronglyTypedId
{
    public FeeMappingId(Guid value) : base(value) { }

    /// <summary>
    /// FeeMapping's CreateDefault and CreateUserRule call this, giving each new mapping a fresh
    /// random Guid.
    /// </summary>
    public static FeeMappingId New() => new(Guid.NewGuid());
    public static FeeMappingId Empty => new(Guid.Empty);
    /// <summary>
    /// Wraps an existing Guid without generating one.
    /// </summary>
    public static FeeMappingId From(Guid value) => new(value);
}
