/*
 * Carries a search term and an active-only flag as a query returning vendor list items.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Vendors.DTOs;

namespace RenlaRa.Application.Vendors.Queries.SearchVendors;

/// <summary>
/// ActiveOnly is true unless the caller passes false.
/// </summary>
public record SearchVendorsQuery(string SearchTerm, bool ActiveOnly = true) : IQuery<IReadOnlyList<VendorListItemDto>>;
