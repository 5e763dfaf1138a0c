/*
 * Domain event records for vehicle creation, update and deactivation. Each sets OccurredOn to the
 * current UTC time when the record is constructed.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage.Events;

public record VehicleCreatedEvent(VehicleId VehicleId, string Name) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

public record VehicleUpdatedEvent(VehicleId VehicleId, string PropertyChanged) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

public record VehicleDeactivatedEvent(VehicleId VehicleId) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
