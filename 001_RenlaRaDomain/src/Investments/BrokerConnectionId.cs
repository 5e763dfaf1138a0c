/*
 * Wraps a Guid as a BrokerConnection's identifier; New draws a random Guid, while From wraps a
 * given one.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Strongly-typed identifier for a broker connection.
/// </summary>
public record BrokerConnectionId : GuidStronglyTypedId
{
    public BrokerConnectionId(Guid value) : base(value) { }

    public static BrokerConnectionId New() => new(Guid.NewGuid());
    /// <summary>
    /// Each read returns a fresh instance wrapping Guid.Empty.
    /// </summary>
    public static BrokerConnectionId Empty => new(Guid.Empty);

    public static BrokerConnectionId From(Guid value) => new(value);
}
