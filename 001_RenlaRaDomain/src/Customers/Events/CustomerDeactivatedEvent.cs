using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Customers.Events;

/// <summary>
/// Domain event raised when a Customer is deactivated.
/// </summary>
/// <param name="CustomerId">The unique identifier of the deactivated customer.</param>
/// <param name="Name">The name of the customer.</param>
public record CustomerDeactivatedEvent(
    CustomerId CustomerId,
    string Name) : DomainEvent;
