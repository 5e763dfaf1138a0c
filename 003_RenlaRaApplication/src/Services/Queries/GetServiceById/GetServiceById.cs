/*
 * Answers a by-id query through MediatR. The handler loads the service by its typed id and returns
 * null when none exists. Otherwise it loads the default category, if one is set, to get its name,
 * then maps the service with ToDto.
 */
using MediatR;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Mappings;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Queries.GetServiceById;

public record GetServiceByIdQuery(Guid ServiceId) : IRequest<ServiceDto?>;

public class GetServiceByIdQueryHandler : IRequestHandler<GetServiceByIdQuery, ServiceDto?>
{
    private readonly IServiceRepository _serviceRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetServiceByIdQueryHandler(
        IServiceRepository serviceRepository,
        ICategoryRepository categoryRepository)
    {
        _serviceRepository = serviceRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<ServiceDto?> Handle(GetServiceByIdQuery query, CancellationToken cancellationToken)
    {
        // The repository takes the typed ServiceId, not the raw Guid.
        var id = new ServiceId(query.ServiceId);
        var service = await _serviceRepository.GetByIdAsync(id, cancellationToken);

        if (service is null)
        {
            // Not found is reported as null rather than an exception.
            return null;
        }

        string? categoryName = null;
        if (service.DefaultCategoryId != null)
        {
            // This second read runs only when a default category is set. If that category is
            // missing, the name stays null while the id remains in the DTO.
            var category = await _categoryRepository.GetByIdAsync(service.DefaultCategoryId, cancellationToken);
            categoryName = category?.Name;
        }

        return service.ToDto(categoryName);
    }
}
