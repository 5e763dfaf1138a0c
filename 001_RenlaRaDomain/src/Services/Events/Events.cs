namespace RenlaRa.Domain.Services.Events;

using RenlaRa.Domain.Common;

/// <summary>
/// Raised when a service is deactivated.
/// </summary>
public record ServiceDeactivatedEvent(ServiceId ServiceId, string Name) : IDomainEvent
{
    /// <summary>
    /// OccurredOn is stamped in UTC when the record is constructed, so it marks when the event
    /// object was created rather than when it was dispatched.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Raised when a service is reactivated.
/// </summary>
public record ServiceReactivatedEvent(ServiceId ServiceId, string Name) : IDomainEvent
{
    /// <summary>
    /// Same UTC construction-time stamp as the other service events.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Raised when a service is deleted.
/// </summary>
public record ServiceDeletedEvent(ServiceId ServiceId, string Name) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
