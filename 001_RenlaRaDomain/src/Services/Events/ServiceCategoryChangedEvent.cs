/*
 * Domain event recording that a service's default income category changed, carrying the new
 * category id.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Services.Events;

public record ServiceCategoryChangedEvent(
    ServiceId ServiceId,
    CategoryId NewCategoryId) : IDomainEvent
{
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
