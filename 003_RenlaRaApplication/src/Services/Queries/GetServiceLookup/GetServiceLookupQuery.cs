using MediatR;
using RenlaRa.Application.Services.DTOs;

namespace RenlaRa.Application.Services.Queries.GetServiceLookup;

/// <summary>
/// Query to get service lookup data for UI dropdowns.
/// </summary>
public record GetServiceLookupQuery(
    bool ActiveOnly = true,
    bool IncludeRecentlyUsed = false,
    int RecentCount = 5
) : IRequest<ServiceLookupResult>;

/// <summary>
/// Result containing service lookup lists.
/// </summary>
public record ServiceLookupResult
{
    /// <summary>
    /// Both lists default to empty arrays so a result built without them still serialises as empty
    /// rather than null.
    /// </summary>
    public IReadOnlyList<ServiceLookupDto> RecentServices { get; init; } = Array.Empty<ServiceLookupDto>();
    public IReadOnlyList<ServiceLookupDto> AllServices { get; init; } = Array.Empty<ServiceLookupDto>();
}
