/*
 * Immutable record holding one vendor's row in a 1099 report: its identity, tax ID details, total
 * payments, a readiness flag and an optional address.
 */
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.DTOs;

public record Vendor1099ReportItemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? MaskedTaxId { get; init; }
    public TaxIdType? TaxIdType { get; init; }
    public bool HasTaxId { get; init; }
    public decimal TotalPayments { get; init; }
    public bool IsReady { get; init; }
    /// <summary>
    /// The address record comes from the customer DTO namespace and may be null.
    /// </summary>
    public AddressDto? Address { get; init; }
}
