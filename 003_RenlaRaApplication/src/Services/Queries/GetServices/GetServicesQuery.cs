using MediatR;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Queries.GetServices;

/// <summary>
/// Query to retrieve all services.
/// </summary>
public record GetServicesQuery(
    bool IncludeInactive = false,
    bool ActiveOnly = true,
    RateType? RateTypeFilter = null
) : IRequest<IReadOnlyList<ServiceListItemDto>>;
