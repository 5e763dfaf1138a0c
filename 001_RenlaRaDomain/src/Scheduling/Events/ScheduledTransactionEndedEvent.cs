using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Scheduling.Events;

/// <summary>
/// Raised when a scheduled transaction has ended (no more occurrences).
/// </summary>
public record ScheduledTransactionEndedEvent(
    ScheduledTransactionId ScheduledTransactionId,
    int TotalGeneratedCount) : IDomainEvent
{
    /// <summary>
    /// Stamped once when the record is constructed, so it reflects creation time in UTC rather than
    /// when the event is dispatched.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
