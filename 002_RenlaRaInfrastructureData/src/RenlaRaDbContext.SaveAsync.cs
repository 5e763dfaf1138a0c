using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data;

public partial class RenlaRaDbContext
{
    /// <summary>
    /// The asynchronous save follows the same order as SaveChanges: stamp timestamps, take events
    /// off aggregates, write, then publish the events.
    /// </summary>
    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        UpdateTimestamps();
        var domainEvents = CollectDomainEvents();

        var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);

        if (_domainEventDispatcher != null && domainEvents.Count > 0)
        {
            foreach (var domainEvent in domainEvents)
            {
                await _domainEventDispatcher.DispatchAsync(domainEvent, cancellationToken);
            }
        }

        return result;
    }

    /// <summary>
    /// Events raised on tracked entities and not yet published.
    /// </summary>
    internal IEnumerable<IDomainEvent> PeekDomainEvents()
        => ChangeTracker.Entries()
            .Select(e => e.Entity.GetType().GetProperty(nameof(Entity<object>.DomainEvents))?.GetValue(e.Entity))
            .OfType<IEnumerable<IDomainEvent>>()
            .SelectMany(events => events)
            .ToList();
}
