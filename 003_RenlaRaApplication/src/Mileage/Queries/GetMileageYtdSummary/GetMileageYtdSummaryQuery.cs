using MediatR;
using RenlaRa.Application.Mileage.DTOs;

namespace RenlaRa.Application.Mileage.Queries.GetMileageYtdSummary;

/// <summary>
/// Query to get year-to-date mileage summary.
/// </summary>
public record GetMileageYtdSummaryQuery : IRequest<MileageYtdSummaryDto>
{
    /// <summary>
    /// The year to get summary for. If null, uses current year.
    /// </summary>
    public int? Year { get; init; }
}
