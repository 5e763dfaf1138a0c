/*
 * Immutable record holding one vendor's row in a vendor list: contact details, tax ID status, 1099
 * flags, payment totals and audit time, all set only through object initializers.
 */
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.DTOs;

public record VendorListItemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public TaxIdType? TaxIdType { get; init; }
    public string? MaskedTaxId { get; init; }
    public bool HasTaxId { get; init; }
    public bool Is1099Eligible { get; init; }
    public bool NeedsTaxId { get; init; }
    public bool IsActive { get; init; }
    /// <summary>
    /// Defaults to an empty string, not null, when no initializer sets it.
    /// </summary>
    public string Summary { get; init; } = string.Empty;
    public decimal YtdPayments { get; init; }
    public bool Requires1099 { get; init; }
    /// <summary>
    /// Calendar date only, while ModifiedAt below also carries a time of day.
    /// </summary>
    public DateOnly? LastPaymentDate { get; init; }
    public DateTime ModifiedAt { get; init; }
}
