/*
 * Creation event carrying the new service's trimmed name, its rate amount without currency, and
 * its pricing type.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Services.Events;

public record ServiceCreatedEvent(
    ServiceId ServiceId,
    string Name,
    decimal Rate,
    RateType RateType) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
