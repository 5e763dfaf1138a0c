/*
 * Deletes a vehicle only when it exists and has no logged trips. The vehicle is loaded first, then
 * its trip count is checked, and only after both checks pass is it deleted and saved.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Commands.DeleteVehicle;

public class DeleteVehicleCommandHandler : IRequestHandler<DeleteVehicleCommand>
{
    private readonly IVehicleRepository _vehicleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteVehicleCommandHandler(IVehicleRepository vehicleRepository, IUnitOfWork unitOfWork)
    {
        _vehicleRepository = vehicleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteVehicleCommand request, CancellationToken cancellationToken)
    {
        var vehicleId = new VehicleId(request.Id);
        var vehicle = await _vehicleRepository.GetByIdAsync(vehicleId, cancellationToken)
            ?? throw new NotFoundException(nameof(Vehicle), request.Id);

        // Trips keep pointing at their vehicle, so a vehicle with logged trips is deactivated
        // rather than deleted.
        if (await _vehicleRepository.GetMileageEntryCountAsync(vehicleId, cancellationToken) > 0)
        {
            // Any count above zero throws ValidationException keyed to Id, so a vehicle with even
            // one trip is never deleted and nothing is saved.
            throw new ValidationException(nameof(request.Id),
                "This vehicle has logged trips and cannot be deleted. Deactivate it instead.");
        }

        await _vehicleRepository.DeleteAsync(vehicle, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
