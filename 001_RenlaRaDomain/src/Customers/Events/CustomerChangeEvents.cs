using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Customers.Events;

/// <summary>
/// Domain event raised when a Customer's billing address is set or cleared.
/// </summary>
public record CustomerBillingAddressUpdatedEvent(
    CustomerId CustomerId,
    Address? Address) : DomainEvent;

/// <summary>
/// Domain event raised when a Customer's shipping address is set or cleared.
/// </summary>
public record CustomerShippingAddressUpdatedEvent(
    CustomerId CustomerId,
    Address? Address) : DomainEvent;

/// <summary>
/// Domain event raised when a Customer's default payment terms change.
/// </summary>
public record CustomerPaymentTermsChangedEvent(
    CustomerId CustomerId,
    PaymentTerms Terms,
    int? CustomDays) : DomainEvent;

/// <summary>
/// Domain event raised when a deactivated Customer is reactivated.
/// </summary>
public record CustomerReactivatedEvent(
    CustomerId CustomerId,
    string Name) : DomainEvent;
