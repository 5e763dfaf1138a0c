/*
 * Asks MediatR for one vehicle by Guid; the answer may be null.
 */
using MediatR;
using RenlaRa.Application.Mileage.DTOs;

namespace RenlaRa.Application.Mileage.Queries.GetVehicleById;

public record GetVehicleByIdQuery : IRequest<VehicleDto?>
{
    public Guid Id { get; init; }
}
