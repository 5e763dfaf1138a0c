using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Queries.GetAccountBalanceSummary;

/// <summary>
/// Query to get account balance summary (total assets, liabilities, net worth)
/// </summary>
public record GetAccountBalanceSummaryQuery : IQuery<AccountBalanceSummaryDto>;
