using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Customers.Events;

/// <summary>
/// Domain event raised when a Customer is updated.
/// </summary>
/// <param name="CustomerId">The unique identifier of the updated customer.</param>
/// <param name="PropertyName">The name of the property that changed.</param>
public record CustomerUpdatedEvent(
    CustomerId CustomerId,
    string PropertyName) : DomainEvent;
