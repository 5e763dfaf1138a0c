using RenlaRa.Application.Common;
using RenlaRa.Application.Vendors.DTOs;

namespace RenlaRa.Application.Vendors.Queries.GetVendorSummary;

/// <summary>
/// Query to get vendor summary data.
/// </summary>
public record GetVendorSummaryQuery : IQuery<VendorSummaryDto>;
