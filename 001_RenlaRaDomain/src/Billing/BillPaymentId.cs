/*
 * Strongly typed Guid identifier for bill payments, created from a fresh random Guid, the empty
 * Guid, or an existing value.
 */
namespace RenlaRa.Domain.Billing;

using RenlaRa.Domain.Common;

public record BillPaymentId : GuidStronglyTypedId
{
    public BillPaymentId(Guid value) : base(value) { }

    public static BillPaymentId New() => new(Guid.NewGuid());
    public static BillPaymentId Empty => new(Guid.Empty);
    public static BillPaymentId From(Guid value) => new(value);
}
