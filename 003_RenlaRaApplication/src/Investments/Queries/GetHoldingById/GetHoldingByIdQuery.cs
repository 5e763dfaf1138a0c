using MediatR;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Application.Investments.Queries.GetHoldingById;

/// <summary>
/// Query to get a holding by ID.
/// </summary>
public record GetHoldingByIdQuery : IRequest<HoldingDto?>
{
    /// <summary>
    /// An id that matches no holding produces a null result.
    /// </summary>
    public Guid HoldingId { get; init; }
}
