namespace RenlaRa.Domain.Amazon;

using RenlaRa.Domain.Common;

/// <summary>
/// Strongly-typed identifier for AmazonCharge aggregate.
/// </summary>
public record AmazonChargeId : GuidStronglyTypedId
{
    /// <summary>
    /// Wraps a Guid so charge ids cannot be mixed up with other id types.
    /// </summary>
    public AmazonChargeId(Guid value) : base(value) { }

    public static AmazonChargeId New() => new(Guid.NewGuid());

    /// <summary>
    /// Empty is a fresh instance each call, compared by record value.
    /// </summary>
    public static AmazonChargeId Empty => new(Guid.Empty);
}
