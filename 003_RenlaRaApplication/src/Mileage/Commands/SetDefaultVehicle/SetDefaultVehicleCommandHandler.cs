/*
 * Handles SetDefaultVehicleCommand by loading the vehicle by id. A missing vehicle is rejected
 * with NotFoundException and an inactive one with ValidationException. Otherwise the repository
 * marks it default and the unit of work commits.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Commands.SetDefaultVehicle;

public class SetDefaultVehicleCommandHandler : IRequestHandler<SetDefaultVehicleCommand>
{
    private readonly IVehicleRepository _vehicleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public SetDefaultVehicleCommandHandler(
        IVehicleRepository vehicleRepository,
        IUnitOfWork unitOfWork)
    {
        _vehicleRepository = vehicleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(SetDefaultVehicleCommand request, CancellationToken cancellationToken)
    {
        var vehicleId = new VehicleId(request.Id);
        var vehicle = await _vehicleRepository.GetByIdAsync(vehicleId, cancellationToken);

        if (vehicle is null)
        {
            throw new NotFoundException(nameof(Vehicle), request.Id);
        }

        // Existence is checked first, so an unknown id yields NotFoundException rather than a
        // validation error.
        if (!vehicle.IsActive)
        {
            throw new ValidationException(nameof(request.Id), 
                "Cannot set an inactive vehicle as default.");
        }

        await _vehicleRepository.SetDefaultAsync(vehicleId, cancellationToken);

        // Runs after SetDefaultAsync, so whatever that call tracked is persisted in this one save.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
