namespace RenlaRa.Domain.Common;

/// <summary>
/// Base for domain events raised by entities; OccurredOn is stamped in UTC when the event is
/// constructed.
/// </summary>
public abstract record DomainEvent : IDomainEvent
{
    public DateTime OccurredOn { get; init; } = DateTime.UtcNow;
}
