using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Queries.GetAccountBalanceBreakdown;

/// <summary>
/// Query to get detailed balance breakdown for an account
/// </summary>
public record GetAccountBalanceBreakdownQuery(Guid AccountId) : IQuery<AccountBalanceBreakdownDto>;
