/*
 * Strongly typed Guid identifier for bill reminders, created from a fresh random Guid, the empty
 * Guid, or an existing value.
 */
namespace RenlaRa.Domain.Billing;

using RenlaRa.Domain.Common;

public record BillReminderId : GuidStronglyTypedId
{
    public BillReminderId(Guid value) : base(value) { }

    public static BillReminderId New() => new(Guid.NewGuid());
    public static BillReminderId Empty => new(Guid.Empty);
    public static BillReminderId From(Guid value) => new(value);
}
