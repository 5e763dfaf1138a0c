using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetMonthlyComparisonReport;

/// <summary>
/// Query to get monthly marketplace sales compared against accrual/cash entries.
/// </summary>
public record GetMonthlyComparisonReportQuery(
    DateOnly? StartDate = null,
    DateOnly? EndDate = null,
    Guid? MarketplaceAccountId = null) : IQuery<MonthlyComparisonReportDto>;
