/*
 * General change event that names the single service property that changed, such as "Name" or
 * "Code".
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Services.Events;

public record ServiceUpdatedEvent(
    ServiceId ServiceId,
    string PropertyChanged) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
