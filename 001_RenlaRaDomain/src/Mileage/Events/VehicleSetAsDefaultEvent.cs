using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage.Events;

/// <summary>
/// Raised when a <see cref="Vehicle"/> is designated the tenant's default vehicle.
/// </summary>
public record VehicleSetAsDefaultEvent(VehicleId VehicleId) : IDomainEvent
{
    /// <summary>
    /// Set at construction in UTC; records never reassign it because the property has no setter.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
