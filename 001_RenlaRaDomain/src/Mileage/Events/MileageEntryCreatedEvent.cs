using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage.Events;

/// <summary>
/// Raised when a new <see cref="MileageEntry"/> is successfully recorded.
/// </summary>
public record MileageEntryCreatedEvent(
    MileageEntryId MileageEntryId,
    VehicleId VehicleId,
    DateOnly Date,
    decimal Miles,
    decimal DeductionAmount) : IDomainEvent
{
    /// <summary>
    /// Stamped in UTC at construction; the date field carries the trip's calendar date separately.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
