/*
 * Converts Vendor domain entities into the DTOs used by the detail, list, lookup and 1099-report
 * views, and converts incoming address requests into domain addresses. The entity supplies its own
 * fields. Values computed elsewhere (masked tax IDs, category names, payment totals and dates)
 * come in as parameters from the caller, because the entity does not hold them. The vendor DTOs
 * that include an address reuse the address ToDto defined here, and ToAddress handles the reverse
 * direction for requests.
 */
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Vendors;
using DomainAddress = RenlaRa.Domain.Customers.Address;

namespace RenlaRa.Application.Vendors.Mappings;

/// <summary>
/// Mapping extensions for Vendor entities.
/// </summary>
public static class VendorMappings
{
    /// <summary>
    /// Maps a Vendor entity to VendorDto.
    /// </summary>
    public static DTOs.VendorDto ToDto(
        this Vendor vendor,
        string? maskedTaxId = null,
        string? categoryName = null,
        decimal? ytdPayments = null,
        decimal? totalPayments = null,
        int? transactionCount = null,
        DateOnly? lastPaymentDate = null)
    {
        // The category name and payment statistics are passed through unchanged, so a caller that
        // omits them gets null fields rather than zeros. DefaultPaymentMethodName is null whenever
        // the vendor has no default payment method.
        return new DTOs.VendorDto
        {
            Id = vendor.Id.Value,
            Name = vendor.Name,
            ContactName = vendor.ContactName,
            Email = vendor.Email,
            Phone = vendor.Phone,
            Address = vendor.Address?.ToDto(),
            TaxIdType = vendor.TaxIdType,
            MaskedTaxId = maskedTaxId,
            HasTaxId = vendor.HasTaxId,
            Is1099Eligible = vendor.Is1099Eligible,
            NeedsTaxId = vendor.NeedsTaxId,
            DefaultCategoryId = vendor.DefaultCategoryId?.Value,
            DefaultCategoryName = categoryName,
            DefaultPaymentMethod = vendor.DefaultPaymentMethod,
            DefaultPaymentMethodName = vendor.DefaultPaymentMethod?.ToDisplayName(),
            Notes = vendor.Notes,
            IsActive = vendor.IsActive,
            Website = vendor.Website,
            AccountNumber = vendor.AccountNumber,
            DisplayName = vendor.DisplayName,
            Summary = vendor.Summary,
            CreatedAt = vendor.CreatedAt,
            ModifiedAt = vendor.ModifiedAt,
            YtdPayments = ytdPayments,
            TotalPayments = totalPayments,
            TransactionCount = transactionCount,
            LastPaymentDate = lastPaymentDate,
        };
    }

    /// <summary>
    /// Maps a Vendor entity to VendorListItemDto for list views.
    /// </summary>
    public static DTOs.VendorListItemDto ToListItemDto(
        this Vendor vendor,
        string? maskedTaxId = null,
        decimal ytdPayments = 0,
        DateOnly? lastPaymentDate = null)
    {
        // Unlike ToDto, ytdPayments defaults to 0 here, so a list row always has a number.
        // Requires1099 needs both eligibility and a total of at least 600: an eligible vendor paid
        // 599.99 gets false, and one paid exactly 600 gets true. The 600 literal matches
        // Threshold1099 in the 1099 report handler, so the two must change together.
        return new DTOs.VendorListItemDto
        {
            Id = vendor.Id.Value,
            Name = vendor.Name,
            ContactName = vendor.ContactName,
            Email = vendor.Email,
            Phone = vendor.Phone,
            TaxIdType = vendor.TaxIdType,
            MaskedTaxId = maskedTaxId,
            HasTaxId = vendor.HasTaxId,
            Is1099Eligible = vendor.Is1099Eligible,
            NeedsTaxId = vendor.NeedsTaxId,
            IsActive = vendor.IsActive,
            Summary = vendor.Summary,
            YtdPayments = ytdPayments,
            Requires1099 = vendor.Is1099Eligible && ytdPayments >= 600m,
            LastPaymentDate = lastPaymentDate,
            ModifiedAt = vendor.ModifiedAt,
        };
    }

    /// <summary>
    /// Maps a Vendor entity to VendorLookupDto for combobox contexts.
    /// </summary>
    public static DTOs.VendorLookupDto ToLookupDto(this Vendor vendor)
    {
        // Carries only identity, name, contact, eligibility, active state and the default category
        // ID, and leaves out tax, address and payment data.
        return new DTOs.VendorLookupDto
        {
            Id = vendor.Id.Value,
            Name = vendor.Name,
            ContactName = vendor.ContactName,
            Is1099Eligible = vendor.Is1099Eligible,
            DefaultCategoryId = vendor.DefaultCategoryId?.Value,
            IsActive = vendor.IsActive,
        };
    }

    /// <summary>
    /// Maps a Vendor entity to Vendor1099ReportItemDto.
    /// </summary>
    public static DTOs.Vendor1099ReportItemDto To1099ReportItemDto(this Vendor vendor, string? maskedTaxId, decimal totalPayments)
    {
        // IsReady mirrors HasTaxId, so a vendor counts as ready exactly when a tax ID is stored,
        // whatever its address or payment total.
        return new DTOs.Vendor1099ReportItemDto
        {
            Id = vendor.Id.Value,
            Name = vendor.Name,
            MaskedTaxId = maskedTaxId,
            TaxIdType = vendor.TaxIdType,
            HasTaxId = vendor.HasTaxId,
            TotalPayments = totalPayments,
            Address = vendor.Address?.ToDto(),
            IsReady = vendor.HasTaxId,
        };
    }

    /// <summary>
    /// Maps an Address entity to an AddressDto.
    /// </summary>
    public static AddressDto ToDto(this DomainAddress address)
    {
        // Copies both the raw address parts and the two formatted forms produced by the domain
        // address, so consumers of the DTO need no formatting logic of their own.
        return new AddressDto
        {
            Line1 = address.Line1,
            Line2 = address.Line2,
            City = address.City,
            State = address.State,
            PostalCode = address.PostalCode,
            Country = address.Country,
            FormattedSingleLine = address.ToSingleLine(),
            FormattedMultiLine = address.ToMultiLine(),
        };
    }

    /// <summary>
    /// Maps an AddressRequest DTO to an Address entity.
    /// </summary>
    public static DomainAddress? ToAddress(this AddressRequest? request)
    {
        if (request == null)
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(request.Line1) ||
            string.IsNullOrWhiteSpace(request.City) ||
            string.IsNullOrWhiteSpace(request.State) ||
            string.IsNullOrWhiteSpace(request.PostalCode))
        {
            return null;
        }

        return DomainAddress.Create(
            line1: request.Line1,
            city: request.City,
            state: request.State,
            postalCode: request.PostalCode,
            line2: request.Line2,
            country: request.Country);
    }
}
