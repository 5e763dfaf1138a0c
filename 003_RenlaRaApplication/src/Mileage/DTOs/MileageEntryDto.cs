/*
 * Immutable data record for one mileage entry, holding vehicle, route, purpose, distance,
 * deduction and audit fields. Its properties are init-only and it computes nothing itself, so
 * every derived value arrives already set.
 */
namespace RenlaRa.Application.Mileage.DTOs;

public record MileageEntryDto
{
    public Guid Id { get; init; }
    public Guid VehicleId { get; init; }
    /// <summary>
    /// The null! initializers only silence nullable warnings, so a string the creator leaves unset
    /// is still null at runtime.
    /// </summary>
    public string VehicleName { get; init; } = null!;
    public string VehicleDisplayName { get; init; } = null!;
    public DateOnly Date { get; init; }
    public string StartLocation { get; init; } = null!;
    public string EndLocation { get; init; } = null!;
    public string Purpose { get; init; } = null!;
    public decimal Miles { get; init; }
    public bool IsRoundTrip { get; init; }
    public decimal EffectiveMiles { get; init; }
    public decimal RatePerMile { get; init; }
    public decimal DeductionAmount { get; init; }
    public string? Notes { get; init; }
    public decimal? OdometerStart { get; init; }
    public decimal? OdometerEnd { get; init; }
    public Guid? ProjectId { get; init; }
    public string? ProjectName { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
}
