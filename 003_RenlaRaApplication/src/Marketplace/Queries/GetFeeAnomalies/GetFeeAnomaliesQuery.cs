using MediatR;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeAnomalies;

/// <summary>
/// Query to get fee anomalies for the specified time period.
/// </summary>
public record GetFeeAnomaliesQuery : IRequest<GetFeeAnomaliesResult>
{
    /// <summary>
    /// Optional marketplace platform filter.
    /// </summary>
    public MarketplacePlatform? Platform { get; init; }
}
