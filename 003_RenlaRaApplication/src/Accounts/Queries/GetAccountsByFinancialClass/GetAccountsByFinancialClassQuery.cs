/*
 * Returns the active accounts of one financial class as summary DTOs, sorted for display. The
 * handler asks the repository for active accounts, filters them in memory by the query's
 * FinancialClass, orders them and maps them with AutoMapper.
 */
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using MediatR;

namespace RenlaRa.Application.Accounts.Queries.GetAccountsByFinancialClass;

/// <summary>
/// Query to get accounts by financial class (balance sheet or income statement).
/// </summary>
public record GetAccountsByFinancialClassQuery(FinancialClass FinancialClass) : IQuery<IReadOnlyList<AccountSummaryDto>>;

/// <summary>
/// Handler for GetAccountsByFinancialClassQuery.
/// </summary>
public class GetAccountsByFinancialClassQueryHandler : IRequestHandler<GetAccountsByFinancialClassQuery, IReadOnlyList<AccountSummaryDto>>
{
    private readonly IAccountRepository _accountRepository;
    private readonly AutoMapper.IMapper _mapper;

    public GetAccountsByFinancialClassQueryHandler(IAccountRepository accountRepository, AutoMapper.IMapper mapper)
    {
        _accountRepository = accountRepository;
        _mapper = mapper;
    }

    public async Task<IReadOnlyList<AccountSummaryDto>> Handle(
        GetAccountsByFinancialClassQuery query,
        CancellationToken cancellationToken)
    {
        var accounts = await _accountRepository.GetActiveAccountsAsync(cancellationToken);

        // Filtering runs only after the whole active list is loaded. Within the kept class,
        // accounts sort by DisplayOrder and then by Name, so two accounts with order 1 named
        // "Cash" and "Bank" come out Bank, then Cash.
        var filteredAccounts = accounts
            .Where(a => a.FinancialClass == query.FinancialClass)
            .OrderBy(a => a.DisplayOrder)
            .ThenBy(a => a.Name)
            .ToList();

        return _mapper.Map<List<AccountSummaryDto>>(filteredAccounts);
    }
}
