/*
 * Init-only records carry the vendor fields for creating and for updating a vendor. The update
 * shape repeats every create field and adds Id and ClearTaxId. Name defaults to an empty string,
 * while the other reference and optional fields are nullable.
 */
using RenlaRa.Domain.Vendors;
using RenlaRa.Application.Customers.DTOs;

namespace RenlaRa.Application.Vendors.DTOs;

public record CreateVendorRequest
{
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public AddressRequest? Address { get; init; }
    /// <summary>
    /// This is a plain bool, so an omitted value arrives as false, unlike the nullable TaxIdType
    /// and TaxId beside it.
    /// </summary>
    public bool Is1099Eligible { get; init; }
    public TaxIdType? TaxIdType { get; init; }
    public string? TaxId { get; init; }
    public Guid? DefaultCategoryId { get; init; }
    public PaymentMethod? DefaultPaymentMethod { get; init; }
    public string? Notes { get; init; }
    public string? Website { get; init; }
    public string? AccountNumber { get; init; }
}

public record UpdateVendorRequest
{
    /// <summary>
    /// If Id is not set, it holds Guid.Empty.
    /// </summary>
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public AddressRequest? Address { get; init; }
    public bool Is1099Eligible { get; init; }
    public TaxIdType? TaxIdType { get; init; }
    public string? TaxId { get; init; }
    public bool ClearTaxId { get; init; }
    public Guid? DefaultCategoryId { get; init; }
    public PaymentMethod? DefaultPaymentMethod { get; init; }
    public string? Notes { get; init; }
    public string? Website { get; init; }
    public string? AccountNumber { get; init; }
}
