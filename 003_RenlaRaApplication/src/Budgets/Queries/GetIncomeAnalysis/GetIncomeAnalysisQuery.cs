using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Queries.GetIncomeAnalysis;

/// <summary>
/// Query to analyze income across a date range, grouped by category.
/// </summary>
/// <param name="StartDate">Start of the analysis period</param>
/// <param name="EndDate">End of the analysis period</param>
public record GetIncomeAnalysisQuery(
    DateOnly StartDate,
    DateOnly EndDate) : IQuery<IncomeAnalysisSummaryDto>;
