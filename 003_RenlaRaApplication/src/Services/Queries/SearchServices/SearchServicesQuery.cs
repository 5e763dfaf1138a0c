using MediatR;
using RenlaRa.Application.Services.DTOs;

namespace RenlaRa.Application.Services.Queries.SearchServices;

/// <summary>
/// Query to search services by name or other criteria.
/// </summary>
public record SearchServicesQuery(
    string SearchTerm,
    bool ActiveOnly = true
) : IRequest<IReadOnlyList<ServiceListItemDto>>;
