using RenlaRa.Application.Common;
using RenlaRa.Application.Vendors.DTOs;

namespace RenlaRa.Application.Vendors.Queries.GetVendorLookup;

/// <summary>
/// Query to get vendors for dropdown/lookup (minimal data).
/// </summary>
public record GetVendorLookupQuery(bool ActiveOnly = true) : IQuery<IReadOnlyList<VendorLookupDto>>;
