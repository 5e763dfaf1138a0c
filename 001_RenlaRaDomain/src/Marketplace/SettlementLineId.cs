/*
 * Wraps a Guid as the typed identity of a settlement line, and New issues a random one.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

/// <summary>Strongly-typed identifier for <see cref="SettlementLine"/>.</summary>
public record SettlementLineId(Guid Value) : GuidStronglyTypedId(Value)
{
    public static SettlementLineId New() => new(Guid.NewGuid());
}
