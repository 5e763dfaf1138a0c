using MediatR;
using RenlaRa.Application.Mileage.DTOs;

namespace RenlaRa.Application.Mileage.Queries.GetMileageEntryById;

/// <summary>
/// Query to get a mileage entry by its ID.
/// </summary>
public record GetMileageEntryByIdQuery : IRequest<MileageEntryDto?>
{
    /// <summary>
    /// The mileage entry ID.
    /// </summary>
    public Guid Id { get; init; }
}
