/*
 * Request for vehicle summaries; ActiveOnly is passed straight to the repository filter.
 */
using MediatR;
using RenlaRa.Application.Mileage.DTOs;

namespace RenlaRa.Application.Mileage.Queries.GetVehicles;

public record GetVehiclesQuery : IRequest<IReadOnlyList<VehicleSummaryDto>>
{
    public bool ActiveOnly { get; init; }
}
