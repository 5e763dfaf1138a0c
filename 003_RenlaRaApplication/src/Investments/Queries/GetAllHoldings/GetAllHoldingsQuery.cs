/*
 * Answers a read query for holding summaries, optionally limited to one account. It loads holdings
 * with their securities, looks up the name of each distinct account once, and maps every holding
 * to a summary DTO that carries that name.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Mappings;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetAllHoldings;

/// <summary>
/// Query to get all holdings, optionally filtered by account
/// Uses CQRS-lite pattern for read operations
/// </summary>
public record GetAllHoldingsQuery : IRequest<IReadOnlyList<HoldingSummaryDto>>
{
    public Guid? AccountId { get; init; }
    /// <summary>
    /// Passed unchanged to the repository lookup along with the account filter.
    /// </summary>
    public bool IncludeZeroShares { get; init; }
}

/// <summary>
/// Handler for GetAllHoldingsQuery
/// Returns holdings with security details
/// </summary>
public class GetAllHoldingsQueryHandler : IRequestHandler<GetAllHoldingsQuery, IReadOnlyList<HoldingSummaryDto>>
{
    private readonly IHoldingRepository _holdingRepository;
    private readonly IAccountRepository _accountRepository;

    public GetAllHoldingsQueryHandler(
        IHoldingRepository holdingRepository,
        IAccountRepository accountRepository)
    {
        _holdingRepository = holdingRepository;
        _accountRepository = accountRepository;
    }

    public async Task<IReadOnlyList<HoldingSummaryDto>> Handle(
        GetAllHoldingsQuery request,
        CancellationToken cancellationToken)
    {
        // A missing AccountId becomes a null filter; a present one is wrapped in the AccountId
        // value object.
        var accountId = request.AccountId.HasValue ? new AccountId(request.AccountId.Value) : null;
        
        var holdings = await _holdingRepository.GetWithSecuritiesAsync(
            accountId, 
            request.IncludeZeroShares, 
            cancellationToken);

        // Get unique account IDs and load account names
        var accountIds = holdings.Select(h => h.AccountId).Distinct().ToList();
        var accounts = new Dictionary<AccountId, string>();
        // Runs one lookup per distinct account, not per holding, awaited one after another. For
        // example, ten holdings spread over two accounts cost two calls.
        foreach (var accId in accountIds)
        {
            var acc = await _accountRepository.GetByIdAsync(accId, cancellationToken);
            // Accounts that are not found are left out of the dictionary, so their holdings get
            // the fallback name below.
            if (acc is not null)
            {
                accounts[accId] = acc.Name;
            }
        }

        // Holdings whose account name could not be loaded are labelled "Unknown". An empty
        // holdings list gives an empty result.
        return holdings.Select(h => h.ToSummaryDto(accounts.GetValueOrDefault(h.AccountId, "Unknown"))).ToList();
    }
}
