/*
 * Returns the full detail view of one mileage entry, or null when no entry has that id. The
 * vehicle is fetched in a second call by the entry's vehicle id, and both objects are flattened
 * into one DTO.
 */
using MediatR;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Queries.GetMileageEntryById;

/// <summary>
/// Handles retrieving a mileage entry by ID.
/// </summary>
public class GetMileageEntryByIdQueryHandler
    : IRequestHandler<GetMileageEntryByIdQuery, MileageEntryDto?>
{
    private readonly IMileageEntryRepository _mileageEntryRepository;
    private readonly IVehicleRepository _vehicleRepository;

    public GetMileageEntryByIdQueryHandler(
        IMileageEntryRepository mileageEntryRepository,
        IVehicleRepository vehicleRepository)
    {
        _mileageEntryRepository = mileageEntryRepository;
        _vehicleRepository = vehicleRepository;
    }

    public async Task<MileageEntryDto?> Handle(
        GetMileageEntryByIdQuery request,
        CancellationToken cancellationToken)
    {
        // The incoming Guid is wrapped in the repository's typed id.
        var entryId = new MileageEntryId(request.Id);
        var entry = await _mileageEntryRepository.GetByIdAsync(entryId, cancellationToken);

        // Returning null here skips the vehicle lookup entirely.
        if (entry == null)
        {
            return null;
        }

        // A null vehicle is tolerated; both VehicleName and VehicleDisplayName fall back to
        // "Unknown".
        var vehicle = await _vehicleRepository.GetByIdAsync(entry.VehicleId, cancellationToken);

        // ProjectId is copied from the entry, but ProjectName is always null in this handler.
        return new MileageEntryDto
        {
            Id = entry.Id.Value,
            VehicleId = entry.VehicleId.Value,
            VehicleName = vehicle?.Name ?? "Unknown",
            VehicleDisplayName = vehicle?.GetDisplayName() ?? "Unknown",
            Date = entry.Date,
            StartLocation = entry.StartLocation,
            EndLocation = entry.EndLocation,
            Purpose = entry.Purpose,
            Miles = entry.Miles,
            IsRoundTrip = entry.IsRoundTrip,
            EffectiveMiles = entry.EffectiveMiles,
            RatePerMile = entry.RatePerMile,
            DeductionAmount = entry.DeductionAmount,
            Notes = entry.Notes,
            OdometerStart = entry.OdometerStart,
            OdometerEnd = entry.OdometerEnd,
            ProjectId = entry.ProjectId,
            ProjectName = null,
            CreatedAt = entry.CreatedAt,
            ModifiedAt = entry.ModifiedAt
        };
    }
}
