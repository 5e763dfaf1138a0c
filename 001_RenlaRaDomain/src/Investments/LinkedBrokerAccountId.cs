using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Strongly-typed identifier for a linked broker account.
/// </summary>
public record LinkedBrokerAccountId : GuidStronglyTypedId
{
    /// <summary>
    /// Wraps a Guid so a linked account id cannot be passed where another entity id is expected.
    /// </summary>
    public LinkedBrokerAccountId(Guid value) : base(value) { }

    public static LinkedBrokerAccountId New() => new(Guid.NewGuid());
    /// <summary>
    /// Guid.Empty marks an unset id and is rejected by guards that check IsEmpty.
    /// </summary>
    public static LinkedBrokerAccountId Empty => new(Guid.Empty);

    public static LinkedBrokerAccountId From(Guid value) => new(value);
}
