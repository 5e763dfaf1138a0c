/*
 * Returns a name-sorted list of vendors for a lookup, with either active vendors only or all
 * vendors depending on the query flag, each mapped to the minimal lookup DTO.
 */
using MediatR;
using RenlaRa.Application.Vendors.DTOs;
using RenlaRa.Application.Vendors.Mappings;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Queries.GetVendorLookup;

/// <summary>
/// Handler for getting vendor lookup list.
/// </summary>
public class GetVendorLookupQueryHandler : IRequestHandler<GetVendorLookupQuery, IReadOnlyList<VendorLookupDto>>
{
    private readonly IVendorRepository _repository;

    public GetVendorLookupQueryHandler(IVendorRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<VendorLookupDto>> Handle(
        GetVendorLookupQuery query,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<Vendor> vendors;

        // ActiveOnly defaults to true in the query, so inactive vendors appear only when the
        // caller passes false.
        if (query.ActiveOnly)
        {
            vendors = await _repository.GetActiveAsync(cancellationToken);
        }
        else
        {
            vendors = await _repository.GetAllAsync(cancellationToken);
        }

        // Sorting is done in memory after the repository call, and ToList materializes the result.
        return vendors
            .OrderBy(v => v.Name)
            .Select(VendorMappings.ToLookupDto)
            .ToList();
    }
}
