/*
 * Wraps a Guid as the typed identifier for wallet connections.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Strongly-typed identifier for the WalletConnection aggregate.
/// </summary>
public record WalletConnectionId : GuidStronglyTypedId
{
    public WalletConnectionId(Guid value) : base(value) { }

    public static WalletConnectionId New() => new(Guid.NewGuid());
    public static WalletConnectionId Empty => new(Guid.Empty);
    /// <summary>
    /// From wraps a Guid the caller already has, while New generates a fresh one.
    /// </summary>
    public static WalletConnectionId From(Guid value) => new(value);
}
