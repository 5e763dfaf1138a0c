using RenlaRa.Application.Common;
using RenlaRa.Application.Vendors.DTOs;

namespace RenlaRa.Application.Vendors.Queries.GetVendors;

/// <summary>
/// Query to get all vendors with optional filtering.
/// </summary>
public record GetVendorsQuery(
    bool IncludeInactive = false,
    bool ActiveOnly = false,
    bool Eligible1099Only = false) : IQuery<IReadOnlyList<VendorListItemDto>>;
