/*
 * MediatR request carrying the vehicle Guid that SetDefaultVehicleCommandHandler makes default.
 */
using MediatR;

namespace RenlaRa.Application.Mileage.Commands.SetDefaultVehicle;

public record SetDefaultVehicleCommand : IRequest
{
    public Guid Id { get; init; }
}
