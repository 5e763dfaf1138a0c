/*
 * Raised when a service's rate amount or rate type changes; both fields hold the values after the
 * change.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Services.Events;

public record ServiceRateChangedEvent(
    ServiceId ServiceId,
    decimal NewRate,
    RateType RateType) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
