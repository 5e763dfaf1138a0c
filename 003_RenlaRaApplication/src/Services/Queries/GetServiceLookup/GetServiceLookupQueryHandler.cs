/*
 * Builds the two lists behind a service picker: an optional list of the most-used services and a
 * full list of either active services or all of them. Both lists come from the repository as
 * domain services and are mapped to lookup DTOs.
 */
using MediatR;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Mappings;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Queries.GetServiceLookup;

/// <summary>
/// Handler for GetServiceLookupQuery.
/// </summary>
public class GetServiceLookupQueryHandler : IRequestHandler<GetServiceLookupQuery, ServiceLookupResult>
{
    private readonly IServiceRepository _repository;

    public GetServiceLookupQueryHandler(IServiceRepository repository)
    {
        _repository = repository;
    }

    public async Task<ServiceLookupResult> Handle(
        GetServiceLookupQuery query,
        CancellationToken cancellationToken)
    {
        // Starts as an empty array, so RecentServices is never null when IncludeRecentlyUsed is
        // false.
        IReadOnlyList<ServiceLookupDto> recentServices = Array.Empty<ServiceLookupDto>();
        if (query.IncludeRecentlyUsed)
        {
            // ActiveOnly is not passed here, so this list is limited only by RecentCount, and a
            // service can also appear in AllServices.
            var mostUsed = await _repository.GetMostUsedAsync(query.RecentCount, cancellationToken);
            recentServices = mostUsed.Select(s => s.ToLookupDto()).ToList();
        }

        IReadOnlyList<Service> allServices;
        if (query.ActiveOnly)
        {
            allServices = await _repository.GetActiveAsync(cancellationToken);
        }
        else
        {
            allServices = await _repository.GetAllAsync(cancellationToken);
        }

        return new ServiceLookupResult
        {
            RecentServices = recentServices,
            AllServices = allServices.Select(s => s.ToLookupDto()).ToList()
        };
    }
}
