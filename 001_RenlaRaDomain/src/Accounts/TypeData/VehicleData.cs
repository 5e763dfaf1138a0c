/*
 * Holds a vehicle's details as an immutable record with init-only members, so equality is by value
 * and edits go through a with copy.
 */
namespace RenlaRa.Domain.Accounts.TypeData;

public record VehicleData
{
    /// <summary>
    /// Make and Model stay null unless an initializer sets them, despite their non-nullable type.
    /// </summary>
    public string Make { get; init; } = null!;
    public string Model { get; init; } = null!;
    public int Year { get; init; }
    public string? Vin { get; init; }
    public string? LicensePlate { get; init; }
    public DateOnly? PurchaseDate { get; init; }
    public decimal? PurchasePrice { get; init; }
    public int? CurrentMileage { get; init; }
    public decimal EstimatedValue { get; init; }
    public DateOnly? LastValueEstimateDate { get; init; }
    public string FuelType { get; init; } = "Gasoline";
    public string? Color { get; init; }
    public Guid? LinkedLoanAccountId { get; init; }
    public Guid? LinkedMileageVehicleId { get; init; }
    public decimal? InsuranceAnnual { get; init; }
    public decimal? RegistrationAnnual { get; init; }
    /// <summary>
    /// IsBusinessVehicle and BusinessUsePercent are set separately, and nothing here makes one
    /// follow from the other.
    /// </summary>
    public bool IsBusinessVehicle { get; init; }
    public decimal? BusinessUsePercent { get; init; }
}
