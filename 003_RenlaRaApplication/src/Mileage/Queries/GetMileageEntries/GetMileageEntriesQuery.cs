using MediatR;
using RenlaRa.Application.Mileage.DTOs;

namespace RenlaRa.Application.Mileage.Queries.GetMileageEntries;

/// <summary>
/// Query to get mileage entries with optional filters.
/// </summary>
public record GetMileageEntriesQuery : IRequest<GetMileageEntriesResult>
{
    /// <summary>
    /// Start date for the query.
    /// </summary>
    public DateOnly? StartDate { get; init; }

    /// <summary>
    /// End date for the query.
    /// </summary>
    public DateOnly? EndDate { get; init; }

    /// <summary>
    /// Filter by vehicle ID.
    /// </summary>
    public Guid? VehicleId { get; init; }

    /// <summary>
    /// Search term for description/purpose.
    /// </summary>
    public string? SearchTerm { get; init; }

    /// <summary>
    /// Maximum number of entries to return.
    /// </summary>
    public int MaxResults { get; init; } = 100;
}
