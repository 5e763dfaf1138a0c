using RenlaRa.Domain.Common;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Domain.Scheduling.Events;

/// <summary>
/// Domain event raised when a scheduled transaction is created
/// </summary>
public record ScheduledTransactionCreatedEvent(
    ScheduledTransactionId ScheduledTransactionId,
    AccountId AccountId,
    string Payee,
    Money Amount,
    ScheduleFrequency Frequency) : IDomainEvent
{
    /// <summary>
    /// When this event occurred
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Domain event raised when a scheduled transaction is updated
/// </summary>
public record ScheduledTransactionUpdatedEvent(
    ScheduledTransactionId ScheduledTransactionId,
    string PropertyName) : IDomainEvent
{
    /// <summary>
    /// When this event occurred
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Domain event raised when a scheduled transaction is paused
/// </summary>
public record ScheduledTransactionPausedEvent(
    ScheduledTransactionId ScheduledTransactionId) : IDomainEvent
{
    /// <summary>
    /// When this event occurred
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Domain event raised when a scheduled transaction is resumed
/// </summary>
public record ScheduledTransactionResumedEvent(
    ScheduledTransactionId ScheduledTransactionId,
    DateOnly NextDueDate) : IDomainEvent
{
    /// <summary>
    /// When this event occurred
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Domain event raised when a scheduled transaction is skipped
/// </summary>
public record ScheduledTransactionSkippedEvent(
    ScheduledTransactionId ScheduledTransactionId,
    DateOnly SkippedDate,
    DateOnly NewNextDueDate) : IDomainEvent
{
    /// <summary>
    /// When this event occurred
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

/// <summary>
/// Domain event raised when a scheduled transaction is executed
/// </summary>
public record ScheduledTransactionGeneratedEvent(
    ScheduledTransactionId ScheduledTransactionId,
    DateOnly GeneratedForDate,
    int TotalGeneratedCount) : IDomainEvent
{
    /// <summary>
    /// When this event occurred
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
