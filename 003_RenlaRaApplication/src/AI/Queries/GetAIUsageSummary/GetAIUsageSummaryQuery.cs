using MediatR;
using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Queries.GetAIUsageSummary;

/// <summary>
/// Query to get AI usage statistics for a date range.
/// </summary>
/// <param name="StartDate">Start of the date range</param>
/// <param name="EndDate">End of the date range</param>
public record GetAIUsageSummaryQuery(
    DateTime StartDate,
    DateTime EndDate) : IRequest<AIUsageSummaryDto>;
