/*
 * Wraps a Guid in its own identifier type for invoice line items, so it cannot be swapped with
 * other ids.
 */
namespace RenlaRa.Domain.Amazon;

using RenlaRa.Domain.Common;

/// <summary>
/// Strongly-typed identifier for AmazonInvoiceItem entity.
/// </summary>
public record AmazonInvoiceItemId : GuidStronglyTypedId
{
    public AmazonInvoiceItemId(Guid value) : base(value) { }

    public static AmazonInvoiceItemId New() => new(Guid.NewGuid());

    /// <summary>
    /// Builds a fresh instance on every access.
    /// </summary>
    public static AmazonInvoiceItemId Empty => new(Guid.Empty);
}
