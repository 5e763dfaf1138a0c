/*
 * Domain events for security price changes and activation toggles; OccurredOn is stamped in UTC
 * when each record is constructed, separately from the PriceDate it carries.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments.Events;

public record SecurityPriceUpdatedEvent(SecurityId SecurityId, Money OldPrice, Money NewPrice, DateTime PriceDate) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

public record SecurityDeactivatedEvent(SecurityId SecurityId, string Symbol) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}

public record SecurityReactivatedEvent(SecurityId SecurityId, string Symbol) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
