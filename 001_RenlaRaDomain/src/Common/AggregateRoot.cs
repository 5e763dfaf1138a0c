namespace RenlaRa.Domain.Common;

/// <summary>
/// Base for aggregate roots. Version counts the changes made through the aggregate and serves
/// the persistence layer for change tracking.
/// </summary>
public abstract class AggregateRoot<TId> : Entity<TId>, IAggregateRoot
{
    protected AggregateRoot() { } // EF Core

    protected AggregateRoot(TId id) : base(id) { }

    public int Version { get; protected set; }

    protected void IncrementVersion() => Version++;
}
