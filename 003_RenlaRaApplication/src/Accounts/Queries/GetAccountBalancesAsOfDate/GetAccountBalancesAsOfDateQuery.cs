using RenlaRa.Application.Accounts.Services;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Queries.GetAccountBalancesAsOfDate;

/// <summary>
/// Query to get account balances as of a specific date
/// Optimized for historical snapshot calculations
/// Returns a dictionary of account ID to balance info
/// </summary>
public record GetAccountBalancesAsOfDateQuery(DateOnly AsOfDate) : IQuery<IReadOnlyDictionary<Guid, AccountBalanceAsOfDateResult>>;
