/*
 * Builds a yearly mileage summary from two repository calls. The totals come from the year-to-date
 * call keyed by year, and the per-vehicle breakdown comes from a date-range call whose end is
 * clamped to today. The rate shown is the one for the requested year.
 */
using MediatR;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Queries.GetMileageYtdSummary;

/// <summary>
/// Handles retrieving year-to-date mileage summary.
/// </summary>
public class GetMileageYtdSummaryQueryHandler
    : IRequestHandler<GetMileageYtdSummaryQuery, MileageYtdSummaryDto>
{
    private readonly IMileageEntryRepository _mileageEntryRepository;

    public GetMileageYtdSummaryQueryHandler(
        IMileageEntryRepository mileageEntryRepository)
    {
        _mileageEntryRepository = mileageEntryRepository;
    }

    public async Task<MileageYtdSummaryDto> Handle(
        GetMileageYtdSummaryQuery request,
        CancellationToken cancellationToken)
    {
        // A null Year means the current year.
        var year = request.Year ?? DateTime.Today.Year;

        var summary = await _mileageEntryRepository.GetYearToDateSummaryAsync(year, cancellationToken);

        var startDate = new DateOnly(year, 1, 1);
        var endDate = new DateOnly(year, 12, 31);
        // Clamps the range end to today. For a past year the end stays 31 December, and for the
        // current year it becomes today.
        var effectiveEndDate = endDate > DateOnly.FromDateTime(DateTime.Today)
            ? DateOnly.FromDateTime(DateTime.Today)
            : endDate;

        // Uses the clamped range, while the totals above come from the year-keyed call, so the two
        // figures rest on separate queries.
        var vehicleSummaries = await _mileageEntryRepository.GetSummaryByVehicleAsync(
            startDate,
            effectiveEndDate,
            cancellationToken);

        // CurrentRate is looked up for the requested year, not the present one.
        return new MileageYtdSummaryDto
        {
            Year = year,
            TotalMiles = summary.TotalMiles,
            TotalDeduction = summary.TotalDeduction,
            TripCount = summary.TripCount,
            CurrentRate = MileageRates.GetRate(year),
            ByVehicle = vehicleSummaries.Select(v => new VehicleMileageSummaryDto
            {
                VehicleId = v.VehicleId.Value,
                VehicleName = v.VehicleName,
                TotalMiles = v.TotalMiles,
                TotalDeduction = v.TotalDeduction,
                TripCount = v.TripCount
            }).ToList()
        };
    }
}
