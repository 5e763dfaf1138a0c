using RenlaRa.Application.Common;
using RenlaRa.Application.Vendors.DTOs;

namespace RenlaRa.Application.Vendors.Queries.GetVendorById;

/// <summary>
/// Query to get a vendor by ID.
/// </summary>
public record GetVendorByIdQuery(Guid VendorId) : IQuery<VendorDto?>;
