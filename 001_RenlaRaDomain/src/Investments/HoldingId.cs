/*
 * Wraps a Guid as a Holding's identifier; New draws a random Guid, while From and the constructor
 * wrap one.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Strongly-typed identifier for a holding.
/// </summary>
public record HoldingId : GuidStronglyTypedId
{
    public HoldingId(Guid value) : base(value) { }

    public static HoldingId New() => new(Guid.NewGuid());
    public static HoldingId Empty => new(Guid.Empty);

    public static HoldingId From(Guid value) => new(value);
}
