/*
 * Answers a request for every account's balance on a given date by passing the date to the balance
 * service. It returns the service's dictionary keyed by account ID. The handler adds no filtering
 * or mapping of its own.
 */
using MediatR;
using RenlaRa.Application.Accounts.Services;

namespace RenlaRa.Application.Accounts.Queries.GetAccountBalancesAsOfDate;

/// <summary>
/// Handler for getting account balances as of a specific date
/// Optimized for historical snapshot calculations
/// </summary>
public class GetAccountBalancesAsOfDateQueryHandler : IRequestHandler<GetAccountBalancesAsOfDateQuery, IReadOnlyDictionary<Guid, AccountBalanceAsOfDateResult>>
{
    private readonly IAccountBalanceService _balanceService;

    public GetAccountBalancesAsOfDateQueryHandler(IAccountBalanceService balanceService)
    {
        _balanceService = balanceService;
    }

    public async Task<IReadOnlyDictionary<Guid, AccountBalanceAsOfDateResult>> Handle(
        GetAccountBalancesAsOfDateQuery query,
        CancellationToken cancellationToken)
    {
        // The result is returned exactly as the service builds it.
        return await _balanceService.CalculateAllBalancesAsOfDateAsync(query.AsOfDate, cancellationToken);
    }
}
