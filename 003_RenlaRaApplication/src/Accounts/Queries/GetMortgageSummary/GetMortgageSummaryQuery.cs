using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Queries.GetMortgageSummary;

/// <summary>
/// Query to get comprehensive mortgage summary including escrow data and payment breakdowns.
/// </summary>
public record GetMortgageSummaryQuery(Guid AccountId) : IQuery<MortgageSummaryReportDto>;
