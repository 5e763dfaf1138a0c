/*
 * Wraps a Guid in two separate record types, one for invoices and one for invoice items, so the
 * two kinds of id stay distinct types.
 */
namespace RenlaRa.Domain.Amazon;

using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

/// <summary>Strongly-typed identifier for an Amazon invoice.</summary>
public record AmazonInvoiceId : Common.GuidStronglyTypedId
{
    public AmazonInvoiceId(Guid value) : base(value) { }

    public static AmazonInvoiceId New() => new(Guid.NewGuid());
    /// <summary>
    /// Empty builds a new instance around Guid.Empty on every read, while New draws a fresh random
    /// Guid on each call.
    /// </summary>
    public static AmazonInvoiceId Empty => new(Guid.Empty);
}

/// <summary>Strongly-typed identifier for an Amazon invoice item.</summary>
public record AmazonInvoiceItemId : Common.GuidStronglyTypedId
{
    public AmazonInvoiceItemId(Guid value) : base(value) { }

    public static AmazonInvoiceItemId New() => new(Guid.NewGuid());
    public static AmazonInvoiceItemId Empty => new(Guid.Empty);
}
