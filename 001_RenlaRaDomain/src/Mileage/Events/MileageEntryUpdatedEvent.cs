using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage.Events;

/// <summary>
/// Raised when an existing <see cref="MileageEntry"/> is updated.
/// Carries the new computed values.
/// </summary>
public record MileageEntryUpdatedEvent(
    MileageEntryId MileageEntryId,
    decimal Miles,
    decimal DeductionAmount) : IDomainEvent
{
    /// <summary>
    /// Captured in UTC when the event is built, not when the entry is saved.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
