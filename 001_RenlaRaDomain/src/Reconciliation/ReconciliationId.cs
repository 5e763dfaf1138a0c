/*
 * Wraps a Guid as a typed reconciliation id: New makes a random one and From wraps a given Guid.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Reconciliation;

public record ReconciliationId : GuidStronglyTypedId
{
    public ReconciliationId(Guid value) : base(value) { }
    public static ReconciliationId New() => new(Guid.NewGuid());
    public static ReconciliationId From(Guid id) => new(id);
    public static ReconciliationId Empty => new(Guid.Empty);
}
