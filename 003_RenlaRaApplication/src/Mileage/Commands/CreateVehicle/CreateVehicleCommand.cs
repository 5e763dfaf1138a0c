/*
 * Adds a vehicle after checking that its name isn't taken, then makes it the default vehicle if
 * asked. The vehicle is saved before SetDefaultAsync runs, with a second save after it, so the
 * default is set on a vehicle that is already stored.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Commands.CreateVehicle;

/// <summary>
/// Adds a vehicle; returns its ID.
/// </summary>
public record CreateVehicleCommand : IRequest<Guid>
{
    public string Name { get; init; } = string.Empty;
    public string? Make { get; init; }
    public string? Model { get; init; }
    public int? Year { get; init; }
    public bool SetAsDefault { get; init; }
    public string? Notes { get; init; }
}

public class CreateVehicleCommandHandler : IRequestHandler<CreateVehicleCommand, Guid>
{
    private readonly IVehicleRepository _vehicleRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateVehicleCommandHandler(IVehicleRepository vehicleRepository, IUnitOfWork unitOfWork)
    {
        _vehicleRepository = vehicleRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateVehicleCommand request, CancellationToken cancellationToken)
    {
        // The second argument is null here, whereas the update handler passes the vehicle's own
        // id. A taken name throws ValidationException before anything is created.
        if (await _vehicleRepository.NameExistsAsync(request.Name, null, cancellationToken))
        {
            throw new ValidationException(nameof(request.Name), "A vehicle with this name already exists.");
        }

        var vehicle = Vehicle.Create(request.Name, request.Make, request.Model, request.Year);
        vehicle.SetNotes(request.Notes);

        await _vehicleRepository.AddAsync(vehicle, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // When SetAsDefault is false, the single save above is the only write.
        if (request.SetAsDefault)
        {
            await _vehicleRepository.SetDefaultAsync(vehicle.Id, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        // Returns the raw Guid held inside the VehicleId.
        return vehicle.Id.Value;
    }
}
