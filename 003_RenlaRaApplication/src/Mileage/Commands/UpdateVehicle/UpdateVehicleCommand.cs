/*
 * Replaces a vehicle's name, make, model, year, notes and active state in one command. The vehicle
 * is loaded, its new name is checked against the other vehicles, each domain setter is applied,
 * and the result is updated and saved.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Commands.UpdateVehicle;

/// <summary>
/// Replaces a vehicle's details and active state.
/// </summary>
public record UpdateVehicleCommand : IRequest
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Make { get; init; }
    public string? Model { get; init; }
    public int? Year { get; init; }
    /// <summary>
    /// IsActive defaults to true, so a command that leaves it out activates the vehicle.
    /// </summary>
    public bool IsActive { get; init; } = true;
    public string? Notes { get; init; }
}

public class UpdateVehicleCommandHandler : IRequestHandler<UpdateVehicleCommand>
{
    private readonly IVehicleRepository _vehicleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateVehicleCommandHandler(IVehicleRepository vehicleRepository, IUnitOfWork unitOfWork)
    {
        _vehicleRepository = vehicleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateVehicleCommand request, CancellationToken cancellationToken)
    {
        var vehicleId = new VehicleId(request.Id);
        var vehicle = await _vehicleRepository.GetByIdAsync(vehicleId, cancellationToken)
            ?? throw new NotFoundException(nameof(Vehicle), request.Id);

        // Unlike creation, the vehicle's own id goes in with the name here. A clash throws before
        // any setter runs, leaving the vehicle unchanged.
        if (await _vehicleRepository.NameExistsAsync(request.Name, vehicleId, cancellationToken))
        {
            throw new ValidationException(nameof(request.Name), "A vehicle with this name already exists.");
        }

        vehicle.UpdateName(request.Name);
        vehicle.UpdateDetails(request.Make, request.Model, request.Year);
        vehicle.SetNotes(request.Notes);
        // Every setter above gets the command's values, so fields left null in the command are
        // passed on as null.
        if (request.IsActive)
            vehicle.Activate();
        else
            vehicle.Deactivate();

        await _vehicleRepository.UpdateAsync(vehicle, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
