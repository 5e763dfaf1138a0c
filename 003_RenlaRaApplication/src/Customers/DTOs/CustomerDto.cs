/*
 * Holds a customer's contact fields, addresses, payment terms, status, audit times and optional
 * invoice statistics. Every value is filled in by whoever builds the record; the record derives
 * nothing itself.
 */
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.DTOs;

/// <summary>
/// Full customer details for the editor and detail views.
/// </summary>
public record CustomerDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    /// <summary>
    /// ShippingAddress, ShippingAddressSameAsBilling and EffectiveShippingAddress are separate
    /// values. Nothing here keeps them consistent, so the builder must set all three.
    /// </summary>
    public AddressDto? BillingAddress { get; init; }
    public AddressDto? ShippingAddress { get; init; }
    public bool ShippingAddressSameAsBilling { get; init; }
    public AddressDto? EffectiveShippingAddress { get; init; }
    /// <summary>
    /// The payment-terms fields are also independent: EffectivePaymentTermsDays and
    /// PaymentTermsDisplayName are not computed here from DefaultPaymentTerms and
    /// CustomPaymentTermsDays.
    /// </summary>
    public PaymentTerms DefaultPaymentTerms { get; init; }
    public string PaymentTermsDisplayName { get; init; } = string.Empty;
    public int? CustomPaymentTermsDays { get; init; }
    public int EffectivePaymentTermsDays { get; init; }
    public string? Notes { get; init; }
    public bool IsActive { get; init; }
    public string? Website { get; init; }
    public string? AccountNumber { get; init; }
    public string? TaxId { get; init; }
    public string DisplayName { get; init; } = string.Empty;
    public string Summary { get; init; } = string.Empty;
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
    /// <summary>
    /// The invoice statistics are nullable with no default, so they stay null unless set, and
    /// readers must tell null apart from zero.
    /// </summary>
    public decimal? TotalRevenue { get; init; }
    public decimal? OutstandingBalance { get; init; }
    public int? InvoiceCount { get; init; }
    public DateOnly? LastInvoiceDate { get; init; }
    public int? AverageDaysToPay { get; init; }
}
