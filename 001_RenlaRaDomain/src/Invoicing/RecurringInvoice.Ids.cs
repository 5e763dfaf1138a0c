/*
 * Strongly typed Guid identifiers for recurring invoices and their line items, which keeps the two
 * distinct types. New draws a fresh Guid and Empty wraps Guid.Empty.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing;

public record RecurringInvoiceId : GuidStronglyTypedId
{
    public RecurringInvoiceId(Guid value) : base(value) { }
    public static RecurringInvoiceId New() => new(Guid.NewGuid());
    public static RecurringInvoiceId Empty => new(Guid.Empty);
}

public record RecurringInvoiceLineItemId : GuidStronglyTypedId
{
    public RecurringInvoiceLineItemId(Guid value) : base(value) { }
    public static RecurringInvoiceLineItemId New() => new(Guid.NewGuid());
    public static RecurringInvoiceLineItemId Empty => new(Guid.Empty);
}
