/*
 * Strongly typed Guid identifier for ScheduledInvoiceSend; New draws a fresh Guid and Empty wraps
 * Guid.Empty.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing;

public record ScheduledInvoiceSendId : GuidStronglyTypedId
{
    public ScheduledInvoiceSendId(Guid value) : base(value) { }
    public static ScheduledInvoiceSendId New() => new(Guid.NewGuid());
    public static ScheduledInvoiceSendId Empty => new(Guid.Empty);
}
