using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Queries.GetSpendingByCategory;

/// <summary>
/// Query to analyze spending by category over a time period.
/// </summary>
public record GetSpendingByCategoryQuery(
    DateOnly StartDate,
    DateOnly EndDate) : IQuery<SpendingAnalysisSummaryDto>;
