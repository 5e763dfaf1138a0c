namespace RenlaRa.Application.Mileage.DTOs;

/// <summary>
/// A vehicle with its year-to-date and all-time mileage.
/// </summary>
public record VehicleSummaryDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string ShortDescription { get; init; } = string.Empty;
    public bool IsActive { get; init; }
    public bool IsDefault { get; init; }
    public decimal YtdMiles { get; init; }
    public decimal YtdDeduction { get; init; }
    public int YtdTripCount { get; init; }
    public decimal TotalMiles { get; init; }
}

/// <summary>
/// Vehicle entry for pickers.
/// </summary>
public record VehicleLookupDto
{
    public Guid Id { get; init; }
    public string DisplayName { get; init; } = string.Empty;
    public bool IsDefault { get; init; }
}
