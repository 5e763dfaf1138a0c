using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage.Events;

/// <summary>
/// Raised when a <see cref="Vehicle"/> aggregate is removed from the system.
/// </summary>
public record VehicleDeletedEvent(VehicleId VehicleId) : IDomainEvent
{
    /// <summary>
    /// Fixed at construction in UTC, independent of when the deletion is persisted.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
