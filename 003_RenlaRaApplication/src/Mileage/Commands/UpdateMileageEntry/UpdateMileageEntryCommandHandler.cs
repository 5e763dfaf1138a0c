/*
 * Applies an UpdateMileageEntryCommand to a stored mileage entry. It loads the entry and switches
 * its vehicle only when the requested vehicle differs, exists and is active. It then sets distance
 * from either the odometer readings or a miles figure. Finally it overwrites locations, notes and
 * project and commits everything with one SaveChangesAsync call.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Commands.UpdateMileageEntry;

public class UpdateMileageEntryCommandHandler : IRequestHandler<UpdateMileageEntryCommand>
{
    private readonly IMileageEntryRepository _mileageEntryRepository;
    private readonly IVehicleRepository _vehicleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateMileageEntryCommandHandler(
        IMileageEntryRepository mileageEntryRepository,
        IVehicleRepository vehicleRepository,
        IUnitOfWork unitOfWork)
    {
        _mileageEntryRepository = mileageEntryRepository;
        _vehicleRepository = vehicleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateMileageEntryCommand request, CancellationToken cancellationToken)
    {
        var entryId = new MileageEntryId(request.Id);
        var entry = await _mileageEntryRepository.GetByIdAsync(entryId, cancellationToken);

        if (entry is null)
        {
            throw new NotFoundException("MileageEntry", request.Id);
        }

        // Handle vehicle change if needed
        var vehicleId = new VehicleId(request.VehicleId);
        // The vehicle lookup and active check run only on a change, so an entry already on an
        // inactive vehicle can still be edited.
        if (entry.VehicleId != vehicleId)
        {
            var vehicle = await _vehicleRepository.GetByIdAsync(vehicleId, cancellationToken);
            if (vehicle is null)
            {
                throw new NotFoundException("Vehicle", request.VehicleId);
            }
            if (!vehicle.IsActive)
            {
                throw new ValidationException(nameof(request.VehicleId), 
                    "Cannot log mileage for an inactive vehicle.");
            }
            entry.ChangeVehicle(vehicleId);
        }

        // Determine miles calculation
        if (request.OdometerStart.HasValue && request.OdometerEnd.HasValue)
        {
            // When both odometer readings are present they take priority, and request.Miles is
            // ignored.
            entry.UpdateFromOdometer(request.OdometerStart.Value, request.OdometerEnd.Value);
            // Passes back entry.Miles as set by UpdateFromOdometer and forces round trip to false,
            // so request.IsRoundTrip has no effect on this path.
            entry.UpdateTrip(
                request.Date,
                request.Purpose,
                entry.Miles, // Already calculated from odometer
                false
            );
        }
        else if (request.Miles.HasValue)
        {
            // Drops any earlier odometer readings, since distance now comes only from the
            // request's miles.
            entry.ClearOdometer();
            entry.UpdateTrip(
                request.Date,
                request.Purpose,
                request.Miles.Value,
                request.IsRoundTrip
            );
        }
        else
        {
            // Reached when neither Miles nor both odometer readings are set, for example when only
            // OdometerStart is given. Changes already made to the entry are not saved because
            // SaveChangesAsync is never reached.
            throw new ValidationException(nameof(request.Miles), 
                "Either miles or odometer readings must be provided.");
        }

        // Update locations
        entry.UpdateLocations(request.StartLocation, request.EndLocation);

        // Update notes
        entry.SetNotes(request.Notes);

        // Update project association
        entry.SetProject(request.ProjectId);

        // One save commits the vehicle, distance, location, notes and project changes together.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
