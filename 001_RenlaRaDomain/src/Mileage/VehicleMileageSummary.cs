/*
 * Carries one vehicle's total miles, total deduction and trip count.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage;

public record VehicleMileageSummary(
    VehicleId VehicleId,
    string VehicleName,
    decimal TotalMiles,
    decimal TotalDeduction,
    int TripCount);
