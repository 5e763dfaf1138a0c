/*
 * Looks up one account by its raw Guid and returns it mapped to an AccountDto. When the repository
 * finds nothing, it returns null instead.
 */
using AutoMapper;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Queries.GetAccountById;

/// <summary>
/// Handler for getting an account by its identifier
/// </summary>
public class GetAccountByIdQueryHandler : IRequestHandler<GetAccountByIdQuery, AccountDto?>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IMapper _mapper;

    public GetAccountByIdQueryHandler(IAccountRepository accountRepository, IMapper mapper)
    {
        _accountRepository = accountRepository;
        _mapper = mapper;
    }

    public async Task<AccountDto?> Handle(GetAccountByIdQuery query, CancellationToken cancellationToken)
    {
        // The repository takes the domain AccountId type, so the Guid is wrapped first.
        var accountId = AccountId.From(query.Id);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);

        // A missing account yields null rather than an exception, so callers must treat null as a
        // normal result.
        if (account == null)
            return null;

        return _mapper.Map<AccountDto>(account);
    }
}
