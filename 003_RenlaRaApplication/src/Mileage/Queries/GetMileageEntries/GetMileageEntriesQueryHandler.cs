/*
 * Builds the mileage list screen's data: picks one repository lookup from the request's filters,
 * then sorts, caps and maps the entries to list rows and pairs them with a summary for the
 * resolved date range. A non-blank search term takes precedence over a vehicle filter, and a
 * vehicle filter over a plain date-range read. Vehicle names come from a lookup of active vehicles
 * that is loaded once per request. The summary is computed from the start and end dates only, so
 * neither the search term nor the vehicle filter narrows it.
 */
using MediatR;
using RenlaRa.Application.Mileage.DTOs;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Queries.GetMileageEntries;

/// <summary>
/// Result of getting mileage entries including summary.
/// </summary>
public record GetMileageEntriesResult
{
    public IReadOnlyList<MileageEntryListItemDto> Entries { get; init; } = Array.Empty<MileageEntryListItemDto>();
    public MileageSummaryDto Summary { get; init; } = null!;
}

/// <summary>
/// Handles retrieving mileage entries.
/// </summary>
public class GetMileageEntriesQueryHandler
    : IRequestHandler<GetMileageEntriesQuery, GetMileageEntriesResult>
{
    private readonly IMileageEntryRepository _mileageEntryRepository;
    private readonly IVehicleRepository _vehicleRepository;

    public GetMileageEntriesQueryHandler(
        IMileageEntryRepository mileageEntryRepository,
        IVehicleRepository vehicleRepository)
    {
        _mileageEntryRepository = mileageEntryRepository;
        _vehicleRepository = vehicleRepository;
    }

    public async Task<GetMileageEntriesResult> Handle(
        GetMileageEntriesQuery request,
        CancellationToken cancellationToken)
    {
        // Missing bounds default to 1 January of the current year through today; the resolved
        // values are reused for the lookup, the summary and the returned range.
        var startDate = request.StartDate ?? new DateOnly(DateTime.Today.Year, 1, 1);
        var endDate = request.EndDate ?? DateOnly.FromDateTime(DateTime.Today);

        // Get vehicles for name lookup
        var vehicles = await _vehicleRepository.GetAllAsync(activeOnly: true, cancellationToken);
        // Only active vehicles are loaded, so entries for any other vehicle fall back to "Unknown"
        // below; ToDictionary throws if two vehicles share an Id.
        var vehicleDict = vehicles.ToDictionary(v => v.Id, v => v);

        // Get entries based on filters
        IReadOnlyList<MileageEntry> entries;

        // When a search term is present, VehicleId is ignored. The search is capped at MaxResults
        // before the date filter runs, so fewer rows than MaxResults can come back even when more
        // matches exist in range.
        if (!string.IsNullOrWhiteSpace(request.SearchTerm))
        {
            entries = await _mileageEntryRepository.SearchAsync(
                request.SearchTerm,
                request.MaxResults,
                cancellationToken);

            // Filter by date range
            entries = entries
                .Where(e => e.Date >= startDate && e.Date <= endDate)
                .ToList();
        }
        else if (request.VehicleId.HasValue)
        {
            var vehicleId = new VehicleId(request.VehicleId.Value);
            entries = await _mileageEntryRepository.GetByVehicleAsync(
                vehicleId,
                startDate,
                endDate,
                cancellationToken);
        }
        else
        {
            // Neither this branch nor the vehicle branch caps the count itself; the Take below
            // applies MaxResults after sorting newest date first, with the later CreatedAt winning
            // ties.
            entries = await _mileageEntryRepository.GetByDateRangeAsync(
                startDate,
                endDate,
                cancellationToken);
        }

        // Map to DTOs
        var entryDtos = entries
            .OrderByDescending(e => e.Date)
            .ThenByDescending(e => e.CreatedAt)
            .Take(request.MaxResults)
            .Select(e =>
            {
                // TryGetValue leaves vehicle null when the Id is not in the active set, which
                // yields "Unknown".
                vehicleDict.TryGetValue(e.VehicleId, out var vehicle);
                return new MileageEntryListItemDto
                {
                    Id = e.Id.Value,
                    VehicleId = e.VehicleId.Value,
                    VehicleName = vehicle?.Name ?? "Unknown",
                    Date = e.Date,
                    Purpose = e.Purpose,
                    Description = e.GetDescription(),
                    MileageString = e.GetMileageString(),
                    EffectiveMiles = e.EffectiveMiles,
                    DeductionAmount = e.DeductionAmount,
                    IsRoundTrip = e.IsRoundTrip,
                    ProjectName = null
                };
            })
            .ToList();

        // Get summary
        var summary = await _mileageEntryRepository.GetSummaryAsync(startDate, endDate, cancellationToken);

        // CurrentRate is the present rate, separate from the repository's AverageRate, and the
        // dates echo the resolved defaults so the caller sees the range actually used.
        var summaryDto = new MileageSummaryDto
        {
            TotalMiles = summary.TotalMiles,
            TotalDeduction = summary.TotalDeduction,
            TripCount = summary.TripCount,
            AverageRate = summary.AverageRate,
            CurrentRate = MileageRates.CurrentRate,
            StartDate = startDate,
            EndDate = endDate
        };

        return new GetMileageEntriesResult
        {
            Entries = entryDtos,
            Summary = summaryDto
        };
    }
}
