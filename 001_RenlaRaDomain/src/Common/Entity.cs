namespace RenlaRa.Domain.Common;

/// <summary>
/// Base for entities: identity by Id, creation/modification stamps (set by the persistence
/// layer on save), and the domain events raised since they were last taken off.
/// </summary>
public abstract class Entity<TId>
{
    private readonly List<IDomainEvent> _domainEvents = [];

    protected Entity() { } // EF Core

    protected Entity(TId id)
    {
        Id = id;
    }

    public TId Id { get; protected set; } = default!;

    public DateTime CreatedAt { get; protected set; }

    public DateTime ModifiedAt { get; protected set; }

    protected void UpdateModifiedTimestamp() => ModifiedAt = DateTime.UtcNow;

    public IReadOnlyCollection<IDomainEvent> DomainEvents => _domainEvents.AsReadOnly();

    protected void AddDomainEvent(IDomainEvent domainEvent) => _domainEvents.Add(domainEvent);

    public void ClearDomainEvents() => _domainEvents.Clear();

    public override bool Equals(object? obj)
    {
        if (obj is not Entity<TId> other || other.GetType() != GetType())
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // Two entities not yet given an id are never the same entity.
        return Id is not null && EqualityComparer<TId>.Default.Equals(Id, other.Id);
    }

    public override int GetHashCode() => Id is null ? 0 : EqualityComparer<TId>.Default.GetHashCode(Id);
}
