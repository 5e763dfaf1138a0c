/*
 * Computes the service dashboard figures from one load of every service, plus a separate request
 * for the five most used. All counting is done in memory over that one list, so the counts agree
 * with one another.
 */
using MediatR;
using RenlaRa.Application.Services.DTOs;
using RenlaRa.Application.Services.Mappings;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Queries.GetServiceSummary;

/// <summary>
/// Handler for GetServiceSummaryQuery.
/// </summary>
public class GetServiceSummaryQueryHandler : IRequestHandler<GetServiceSummaryQuery, ServiceSummaryDto>
{
    private readonly IServiceRepository _repository;

    public GetServiceSummaryQueryHandler(IServiceRepository repository)
    {
        _repository = repository;
    }

    public async Task<ServiceSummaryDto> Handle(
        GetServiceSummaryQuery query,
        CancellationToken cancellationToken)
    {
        var allServices = await _repository.GetAllAsync(cancellationToken);
        var mostUsed = await _repository.GetMostUsedAsync(5, cancellationToken);

        var activeCount = allServices.Count(s => s.IsActive);
        var inactiveCount = allServices.Count(s => !s.IsActive);
        // The three rate-type counts include only active services, so their sum never exceeds
        // ActiveServices. For example, 3 active hourly services and 1 inactive one give
        // HourlyServices 3, InactiveServices 1 and TotalServices 4.
        var hourlyCount = allServices.Count(s => s.IsActive && s.RateType == RateType.Hourly);
        var fixedCount = allServices.Count(s => s.IsActive && s.RateType == RateType.Fixed);
        var perUnitCount = allServices.Count(s => s.IsActive && s.RateType == RateType.PerUnit);
        // Usage is summed over inactive services as well as active ones.
        var totalUsage = allServices.Sum(s => s.UsageCount);

        return new ServiceSummaryDto
        {
            TotalServices = allServices.Count,
            ActiveServices = activeCount,
            InactiveServices = inactiveCount,
            HourlyServices = hourlyCount,
            FixedServices = fixedCount,
            PerUnitServices = perUnitCount,
            TotalUsage = totalUsage,
            MostUsedServices = mostUsed.Select(s => s.ToLookupDto()).ToList()
        };
    }
}
