using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage.Events;

/// <summary>
/// Raised when a <see cref="Vehicle"/> is activated.
/// </summary>
public record VehicleActivatedEvent(VehicleId VehicleId) : IDomainEvent
{
    /// <summary>
    /// Stamped once when the event object is constructed, so it records creation time in UTC, not
    /// the time of dispatch.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
