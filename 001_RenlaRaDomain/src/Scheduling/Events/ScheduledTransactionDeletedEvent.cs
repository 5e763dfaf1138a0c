using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Scheduling.Events;

/// <summary>
/// Raised when a scheduled transaction is deleted.
/// </summary>
public record ScheduledTransactionDeletedEvent(
    ScheduledTransactionId ScheduledTransactionId) : IDomainEvent
{
    /// <summary>
    /// Set at construction in UTC; copies made with a with-expression keep the original timestamp.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
