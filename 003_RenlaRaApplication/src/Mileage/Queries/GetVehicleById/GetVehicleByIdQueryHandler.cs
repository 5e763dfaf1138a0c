/*
 * Answers the single-vehicle query by wrapping the request Guid in the domain id type, loading the
 * vehicle through the repository and copying its fields into a flat DTO, or returning null when
 * the repository finds nothing.
 */
using MediatR;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Queries.GetVehicleById;

public class GetVehicleByIdQueryHandler : IRequestHandler<GetVehicleByIdQuery, VehicleDto?>
{
    private readonly IVehicleRepository _vehicleRepository;

    public GetVehicleByIdQueryHandler(IVehicleRepository vehicleRepository)
    {
        _vehicleRepository = vehicleRepository;
    }

    public async Task<VehicleDto?> Handle(GetVehicleByIdQuery request, CancellationToken cancellationToken)
    {
        var vehicleId = new VehicleId(request.Id);
        var vehicle = await _vehicleRepository.GetByIdAsync(vehicleId, cancellationToken);

        // A missing vehicle yields null rather than an exception, so callers must check the
        // result.
        if (vehicle is null)
            return null;

        return new VehicleDto
        {
            Id = vehicle.Id.Value,
            Name = vehicle.Name,
            Make = vehicle.Make,
            Model = vehicle.Model,
            Year = vehicle.Year,
            IsActive = vehicle.IsActive,
            IsDefault = vehicle.IsDefault,
            Notes = vehicle.Notes,
            CreatedAt = vehicle.CreatedAt,
            ModifiedAt = vehicle.ModifiedAt
        };
    }
}
