/*
 * Slimmer record for listing mileage entries. It holds preformatted Description and MileageString
 * text next to the numeric effective miles and deduction, and like the full entry record it only
 * stores the values set when it is created.
 */
namespace RenlaRa.Application.Mileage.DTOs;

public record MileageEntryListItemDto
{
    public Guid Id { get; init; }
    public Guid VehicleId { get; init; }
    public string VehicleName { get; init; } = null!;
    public DateOnly Date { get; init; }
    public string Purpose { get; init; } = null!;
    public string Description { get; init; } = null!;
    public string MileageString { get; init; } = null!;
    public decimal EffectiveMiles { get; init; }
    public decimal DeductionAmount { get; init; }
    public bool IsRoundTrip { get; init; }
    public string? ProjectName { get; init; }
}
