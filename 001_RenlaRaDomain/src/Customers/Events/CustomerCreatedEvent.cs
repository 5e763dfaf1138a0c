using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Customers.Events;

/// <summary>
/// Domain event raised when a new Customer is created and saved.
/// </summary>
/// <param name="CustomerId">The unique identifier of the newly created customer.</param>
/// <param name="Name">The business display name of the customer.</param>
/// <param name="Email">The primary email address (may be null).</param>
public record CustomerCreatedEvent(
    CustomerId CustomerId,
    string Name,
    string? Email) : DomainEvent;
