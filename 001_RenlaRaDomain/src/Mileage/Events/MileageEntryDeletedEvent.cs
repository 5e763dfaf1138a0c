using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage.Events;

/// <summary>
/// Raised when a <see cref="MileageEntry"/> is deleted.
/// Carries the deleted entry's miles and deduction amount, which are no longer
/// accessible after the entry row is gone.
/// </summary>
public record MileageEntryDeletedEvent(
    MileageEntryId MileageEntryId,
    decimal Miles,
    decimal DeductionAmount) : IDomainEvent
{
    /// <summary>
    /// UTC construction time; the carried values must be read before the entry is removed.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
