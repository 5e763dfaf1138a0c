namespace RenlaRa.Domain.Mileage;

/// <summary>
/// Summarized mileage statistics.
/// </summary>
public record MileageSummary(decimal TotalMiles, decimal TotalDeduction, int TripCount, decimal AverageRate);
