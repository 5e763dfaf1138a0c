/*
 * Bundles a vendor with contact data, the Customers AddressDto, tax fields, defaults and payment
 * figures in one record. The tax id appears only as MaskedTaxId, with HasTaxId and NeedsTaxId
 * flags beside it. The default category and payment method carry names next to their ids, so views
 * need no extra lookups. The payment totals, count and last payment date are nullable, so they can
 * be left unset when not loaded.
 */
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.DTOs;

/// <summary>
/// Full vendor details for the editor and detail views.
/// </summary>
public record VendorDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public AddressDto? Address { get; init; }
    public TaxIdType? TaxIdType { get; init; }
    public string? MaskedTaxId { get; init; }
    public bool HasTaxId { get; init; }
    public bool Is1099Eligible { get; init; }
    public bool NeedsTaxId { get; init; }
    public Guid? DefaultCategoryId { get; init; }
    public string? DefaultCategoryName { get; init; }
    public PaymentMethod? DefaultPaymentMethod { get; init; }
    public string? DefaultPaymentMethodName { get; init; }
    public string? Notes { get; init; }
    public bool IsActive { get; init; }
    public string? Website { get; init; }
    public string? AccountNumber { get; init; }
    public string DisplayName { get; init; } = string.Empty;
    public string Summary { get; init; } = string.Empty;
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
    public decimal? YtdPayments { get; init; }
    public decimal? TotalPayments { get; init; }
    public int? TransactionCount { get; init; }
    public DateOnly? LastPaymentDate { get; init; }
}
