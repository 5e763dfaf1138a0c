/*
 * Wraps a Guid as a settlement line identifier, with factories for a fresh random id, the empty
 * id, or a given value.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

/// <summary>
/// Identifier of a <see cref="SettlementLine"/>.
/// </summary>
public record SettlementLineId : GuidStronglyTypedId
{
    public SettlementLineId(Guid value) : base(value) { }

    public static SettlementLineId New() => new(Guid.NewGuid());
    /// <summary>
    /// A property, yet it builds a new instance on each read.
    /// </summary>
    public static SettlementLineId Empty => new(Guid.Empty);
    public static SettlementLineId From(Guid value) => new(value);
}
