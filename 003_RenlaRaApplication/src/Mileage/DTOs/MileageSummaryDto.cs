/*
 * Immutable records carry mileage totals for a date range, for one year, and per vehicle; the
 * yearly record nests a read-only list of the per-vehicle records. Init-only properties mean
 * instances are filled once through object initializers and compare by value.
 */
using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Mileage.DTOs;

public record MileageSummaryDto
{
    public decimal TotalMiles { get; init; }
    public decimal TotalDeduction { get; init; }
    public int TripCount { get; init; }
    public decimal AverageRate { get; init; }
    public decimal CurrentRate { get; init; }
    public DateOnly StartDate { get; init; }
    public DateOnly EndDate { get; init; }
}

public record VehicleMileageSummaryDto
{
    public Guid VehicleId { get; init; }
    public string VehicleName { get; init; } = null!;
    public decimal TotalMiles { get; init; }
    public decimal TotalDeduction { get; init; }
    public int TripCount { get; init; }
}

public record MileageYtdSummaryDto
{
    public int Year { get; init; }
    public decimal TotalMiles { get; init; }
    public decimal TotalDeduction { get; init; }
    public int TripCount { get; init; }
    public decimal CurrentRate { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a yearly summary built without vehicles enumerates as empty
    /// rather than null.
    /// </summary>
    public IReadOnlyList<VehicleMileageSummaryDto> ByVehicle { get; init; } = [];
}
