/*
 * Returns the accounts of one AccountType as summary DTOs, sorted for display. Unlike the
 * financial-class query, this one lets the repository filter by type and adds no status filter of
 * its own, so which statuses appear depends on GetByTypeAsync.
 */
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using MediatR;

namespace RenlaRa.Application.Accounts.Queries.GetAccountsByType;

/// <summary>
/// Query to get accounts by type.
/// </summary>
public record GetAccountsByTypeQuery(AccountType Type) : IQuery<IReadOnlyList<AccountSummaryDto>>;

/// <summary>
/// Handler for GetAccountsByTypeQuery.
/// </summary>
public class GetAccountsByTypeQueryHandler : IRequestHandler<GetAccountsByTypeQuery, IReadOnlyList<AccountSummaryDto>>
{
    private readonly IAccountRepository _accountRepository;
    private readonly AutoMapper.IMapper _mapper;

    public GetAccountsByTypeQueryHandler(IAccountRepository accountRepository, AutoMapper.IMapper mapper)
    {
        _accountRepository = accountRepository;
        _mapper = mapper;
    }

    public async Task<IReadOnlyList<AccountSummaryDto>> Handle(
        GetAccountsByTypeQuery query,
        CancellationToken cancellationToken)
    {
        var accounts = await _accountRepository.GetByTypeAsync(query.Type, cancellationToken);

        // Sorts by DisplayOrder, then by Name when two accounts share an order, and materializes
        // the list before mapping.
        var filteredAccounts = accounts
            .OrderBy(a => a.DisplayOrder)
            .ThenBy(a => a.Name)
            .ToList();

        return _mapper.Map<List<AccountSummaryDto>>(filteredAccounts);
    }
}
