/*
 * Dispatches domain events asynchronously, either one event or a sequence, with optional
 * cancellation.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Common.Interfaces;

public interface IDomainEventDispatcher
{
    Task DispatchAsync(IDomainEvent domainEvent, CancellationToken cancellationToken = default);
    Task DispatchAsync(IEnumerable<IDomainEvent> domainEvents, CancellationToken cancellationToken = default);
}
