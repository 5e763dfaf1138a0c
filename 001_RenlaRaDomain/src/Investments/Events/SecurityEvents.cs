using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments.Events;

/// <summary>
/// Event raised when a new security is created.
/// </summary>
public record SecurityCreatedEvent(
    SecurityId SecurityId,
    string Symbol,
    string Name,
    SecurityType Type) : IDomainEvent
{
    /// <summary>
    /// Stamped in UTC at construction and read-only. Recreating this event later records the new
    /// time, not the original one, and that time takes part in equality.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Event raised when a security is updated.
/// </summary>
public record SecurityUpdatedEvent(
    SecurityId SecurityId,
    string PropertyChanged) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
