using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments.Events;

/// <summary>
/// Domain event raised when a new holding is created.
/// </summary>
public record HoldingCreatedEvent(
    HoldingId HoldingId,
    AccountId AccountId,
    SecurityId SecurityId,
    decimal Shares,
    Money CostBasis) : IDomainEvent
{
    /// <summary>
    /// Timestamp is taken in UTC when the record is constructed, not when it is dispatched.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
