/*
 * Small immutable record with a vendor's identity, contact, 1099 eligibility, optional default
 * category and active state.
 */
namespace RenlaRa.Application.Vendors.DTOs;

public record VendorLookupDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? ContactName { get; init; }
    public bool Is1099Eligible { get; init; }
    public Guid? DefaultCategoryId { get; init; }
    public bool IsActive { get; init; }
}
