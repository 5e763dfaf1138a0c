/*
 * Define the input for the create and update customer handlers, which read every field of these
 * records. The two records share the same fields, apart from the Id that an update needs.
 */
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.DTOs;

/// <summary>
/// Data for creating a customer.
/// </summary>
public record CreateCustomerRequest
{
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public string? Website { get; init; }
    public string? AccountNumber { get; init; }
    public string? TaxId { get; init; }
    public string? Notes { get; init; }
    /// <summary>
    /// Net30 applies when a request leaves the terms unset. Both handlers pass this value to
    /// SetDefaultPaymentTerms together with CustomPaymentTermsDays.
    /// </summary>
    public PaymentTerms DefaultPaymentTerms { get; init; } = PaymentTerms.Net30;
    public int? CustomPaymentTermsDays { get; init; }
    /// <summary>
    /// Defaults to true, so both handlers ignore ShippingAddress unless a request sets this flag to
    /// false.
    /// </summary>
    public bool ShippingAddressSameAsBilling { get; init; } = true;
    public AddressRequest? BillingAddress { get; init; }
    public AddressRequest? ShippingAddress { get; init; }
}

/// <summary>
/// Data for updating a customer.
/// </summary>
public record UpdateCustomerRequest
{
    /// <summary>
    /// Selects the customer to update; an Id that matches no customer makes the handler throw a
    /// DomainException.
    /// </summary>
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public string? Website { get; init; }
    public string? AccountNumber { get; init; }
    public string? TaxId { get; init; }
    public string? Notes { get; init; }
    public PaymentTerms DefaultPaymentTerms { get; init; } = PaymentTerms.Net30;
    public int? CustomPaymentTermsDays { get; init; }
    public bool ShippingAddressSameAsBilling { get; init; } = true;
    public AddressRequest? BillingAddress { get; init; }
    public AddressRequest? ShippingAddress { get; init; }
}
