/*
 * MediatR request with no response value, carrying one Guid Id.
 */
using MediatR;

namespace RenlaRa.Application.Mileage.Commands.DeleteVehicle;

public record DeleteVehicleCommand : IRequest
{
    public Guid Id { get; init; }
}
