/*
 * Returns the service list for a listing screen. It picks one repository call from the query
 * flags, then attaches each service's default category name. The names come from a single load of
 * all categories into a dictionary keyed by id, so each service is matched in memory rather than
 * by another query.
 */
using MediatR;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Mappings;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Queries.GetServices;

/// <summary>
/// Handler for GetServicesQuery.
/// </summary>
public class GetServicesQueryHandler : IRequestHandler<GetServicesQuery, IReadOnlyList<ServiceListItemDto>>
{
    private readonly IServiceRepository _serviceRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetServicesQueryHandler(
        IServiceRepository serviceRepository,
        ICategoryRepository categoryRepository)
    {
        _serviceRepository = serviceRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<ServiceListItemDto>> Handle(
        GetServicesQuery query,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<Service> services;

        // A rate type filter wins over the other flags: IncludeInactive is then ignored, and only
        // ActiveOnly goes to the repository. Without the filter, either flag can widen the result,
        // so IncludeInactive true with ActiveOnly true still loads all services.
        if (query.RateTypeFilter.HasValue)
        {
            // Filter by rate type
            services = await _serviceRepository.GetByRateTypeAsync(query.RateTypeFilter.Value, query.ActiveOnly, cancellationToken);
        }
        else if (query.IncludeInactive || !query.ActiveOnly)
        {
            // Get all services
            services = await _serviceRepository.GetAllAsync(cancellationToken);
        }
        else
        {
            // Get active services only (default)
            services = await _serviceRepository.GetActiveAsync(cancellationToken);
        }

        // Load category names for mapping
        var categories = await _categoryRepository.GetAllAsync(cancellationToken);
        var categoryNames = categories.ToDictionary(c => c.Id, c => c.Name);

        // Map to list DTOs
        return services.Select(s => s.ToListItemDto(
            s.DefaultCategoryId != null && categoryNames.TryGetValue(s.DefaultCategoryId, out var name) ? name : null
        )).ToList();
    }
}
