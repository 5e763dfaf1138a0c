/*
 * Searches services by a term and maps the matches to list items that carry their default category
 * name. The search and the active filter are left to the repository, and this handler joins the
 * results with category names loaded in full on each call.
 */
using MediatR;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Mappings;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Queries.SearchServices;

/// <summary>
/// Handler for SearchServicesQuery.
/// </summary>
public class SearchServicesQueryHandler : IRequestHandler<SearchServicesQuery, IReadOnlyList<ServiceListItemDto>>
{
    private readonly IServiceRepository _serviceRepository;
    private readonly ICategoryRepository _categoryRepository;

    public SearchServicesQueryHandler(
        IServiceRepository serviceRepository,
        ICategoryRepository categoryRepository)
    {
        _serviceRepository = serviceRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<ServiceListItemDto>> Handle(
        SearchServicesQuery query,
        CancellationToken cancellationToken)
    {
        // Search services
        var services = await _serviceRepository.SearchAsync(query.SearchTerm, query.ActiveOnly, cancellationToken);

        // Load category names for mapping
        var categories = await _categoryRepository.GetAllAsync(cancellationToken);
        // ToDictionary throws if two categories share an id. The null check below keeps a null key
        // away from TryGetValue, and a service whose category is not found gets a null name.
        var categoryNames = categories.ToDictionary(c => c.Id, c => c.Name);

        // Map to list DTOs
        return services.Select(s => s.ToListItemDto(
            s.DefaultCategoryId != null && categoryNames.TryGetValue(s.DefaultCategoryId, out var name) ? name : null
        )).ToList();
    }
}
