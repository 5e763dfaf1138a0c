/*
 * Produces one summary per vehicle with year-to-date and all-time mileage totals. It loads the
 * vehicles and asks the mileage repository twice for per-vehicle sums over two date ranges. It
 * then indexes each result by vehicle id and joins both onto the vehicle list in memory.
 */
using MediatR;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Queries.GetVehicles;

public class GetVehiclesQueryHandler : IRequestHandler<GetVehiclesQuery, IReadOnlyList<VehicleSummaryDto>>
{
    private readonly IVehicleRepository _vehicleRepository;
    private readonly IMileageEntryRepository _mileageEntryRepository;

    public GetVehiclesQueryHandler(IVehicleRepository vehicleRepository, IMileageEntryRepository mileageEntryRepository)
    {
        _vehicleRepository = vehicleRepository;
        _mileageEntryRepository = mileageEntryRepository;
    }

    public async Task<IReadOnlyList<VehicleSummaryDto>> Handle(GetVehiclesQuery request, CancellationToken cancellationToken)
    {
        var vehicles = await _vehicleRepository.GetAllAsync(request.ActiveOnly, cancellationToken);

        // Both ranges end today by the server's local clock, and year-to-date starts on 1 January
        // of the current year.
        var currentYear = DateTime.Today.Year;
        var fromDate = new DateOnly(currentYear, 1, 1);
        var toDate = DateOnly.FromDateTime(DateTime.Today);

        var ytdSummaries = await _mileageEntryRepository.GetSummaryByVehicleAsync(fromDate, toDate, cancellationToken);
        // ToDictionary throws if the repository returns two summaries with the same vehicle id.
        var ytdDict = ytdSummaries.ToDictionary(s => s.VehicleId);

        // All-time totals start on 1 January 2000, so entries dated earlier are not counted.
        var allTimeSummaries = await _mileageEntryRepository.GetSummaryByVehicleAsync(
            new DateOnly(2000, 1, 1), toDate, cancellationToken);
        var allTimeDict = allTimeSummaries.ToDictionary(s => s.VehicleId);

        return vehicles.Select(v =>
        {
            // A vehicle with no entries in a range gets null here, and the fields below fall back
            // to zero.
            ytdDict.TryGetValue(v.Id, out var ytd);
            allTimeDict.TryGetValue(v.Id, out var allTime);

            return new VehicleSummaryDto
            {
                Id = v.Id.Value,
                Name = v.Name,
                DisplayName = v.GetDisplayName(),
                ShortDescription = v.GetShortDescription(),
                IsActive = v.IsActive,
                IsDefault = v.IsDefault,
                YtdMiles = ytd?.TotalMiles ?? 0m,
                YtdDeduction = ytd?.TotalDeduction ?? 0m,
                YtdTripCount = ytd?.TripCount ?? 0,
                TotalMiles = allTime?.TotalMiles ?? 0m
            };
        }).ToList();
    }
}
