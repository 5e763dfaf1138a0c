/*
 * MediatR request with no response that holds the full replacement state of a mileage entry. The
 * handler takes distance from the odometer pair when both readings are set, and from Miles
 * otherwise.
 */
using MediatR;

namespace RenlaRa.Application.Mileage.Commands.UpdateMileageEntry;

public record UpdateMileageEntryCommand : IRequest
{
    public Guid Id { get; init; }
    public Guid VehicleId { get; init; }
    public DateOnly Date { get; init; }
    public string StartLocation { get; init; } = string.Empty;
    public string EndLocation { get; init; } = string.Empty;
    public string Purpose { get; init; } = string.Empty;
    public decimal? Miles { get; init; }
    public bool IsRoundTrip { get; init; }
    public decimal? OdometerStart { get; init; }
    public decimal? OdometerEnd { get; init; }
    public string? Notes { get; init; }
    public Guid? ProjectId { get; init; }
}
