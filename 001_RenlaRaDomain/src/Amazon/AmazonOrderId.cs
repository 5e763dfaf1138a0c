namespace RenlaRa.Domain.Amazon;

using RenlaRa.Domain.Common;

/// <summary>
/// Strongly-typed identifier for AmazonOrder aggregate.
/// </summary>
public record AmazonOrderId : GuidStronglyTypedId
{
    /// <summary>
    /// Wraps a Guid so order ids cannot be confused with the text OrderId property.
    /// </summary>
    public AmazonOrderId(Guid value) : base(value) { }

    public static AmazonOrderId New() => new(Guid.NewGuid());

    /// <summary>
    /// Empty is a fresh instance each call, compared by record value.
    /// </summary>
    public static AmazonOrderId Empty => new(Guid.Empty);
}
