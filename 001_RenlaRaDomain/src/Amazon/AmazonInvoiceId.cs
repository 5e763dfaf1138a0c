namespace RenlaRa.Domain.Amazon;

using RenlaRa.Domain.Common;

/// <summary>
/// Strongly-typed identifier for AmazonInvoice entity.
/// </summary>
public record AmazonInvoiceId : GuidStronglyTypedId
{
    /// <summary>
    /// Wraps a Guid so invoice ids stay distinct from other id types.
    /// </summary>
    public AmazonInvoiceId(Guid value) : base(value) { }

    public static AmazonInvoiceId New() => new(Guid.NewGuid());

    /// <summary>
    /// Empty is a fresh instance each call, compared by record value.
    /// </summary>
    public static AmazonInvoiceId Empty => new(Guid.Empty);
}
