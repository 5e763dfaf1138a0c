/*
 * Builds a short list of active vehicles, each reduced to its id, display name and default flag.
 */
using MediatR;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Queries.GetVehicleLookup;

public class GetVehicleLookupQueryHandler : IRequestHandler<GetVehicleLookupQuery, IReadOnlyList<VehicleLookupDto>>
{
    private readonly IVehicleRepository _vehicleRepository;

    public GetVehicleLookupQueryHandler(IVehicleRepository vehicleRepository)
    {
        _vehicleRepository = vehicleRepository;
    }

    public async Task<IReadOnlyList<VehicleLookupDto>> Handle(GetVehicleLookupQuery request, CancellationToken cancellationToken)
    {
        var vehicles = await _vehicleRepository.GetAllAsync(activeOnly: true, cancellationToken);
        // Sorting descending on the boolean puts default vehicles first, because true sorts after
        // false; the rest follow alphabetically by name.
        return vehicles
            .OrderByDescending(v => v.IsDefault)
            .ThenBy(v => v.Name)
            .Select(v => new VehicleLookupDto { Id = v.Id.Value, DisplayName = v.GetDisplayName(), IsDefault = v.IsDefault })
            .ToList();
    }
}
