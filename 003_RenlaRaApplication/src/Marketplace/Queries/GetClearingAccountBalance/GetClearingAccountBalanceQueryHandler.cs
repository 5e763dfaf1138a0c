/*
 * Resolves a marketplace account's clearing account balance in two lookups: first the marketplace
 * account by id, then the account it points to through ClearingAccountId. If either lookup finds
 * nothing, the handler returns null instead of throwing, so callers must read null as not found.
 * The result copies the clearing account's id, name, current balance amount and currency code.
 */
using MediatR;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetClearingAccountBalance;

public class GetClearingAccountBalanceQueryHandler : IRequestHandler<GetClearingAccountBalanceQuery, Marketplace.DTOs.ClearingAccountBalanceDto?>
{
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;
    private readonly IAccountRepository _accountRepository;

    public GetClearingAccountBalanceQueryHandler(
        IMarketplaceAccountRepository marketplaceAccountRepository,
        IAccountRepository accountRepository)
    {
        _marketplaceAccountRepository = marketplaceAccountRepository;
        _accountRepository = accountRepository;
    }

    public async Task<Marketplace.DTOs.ClearingAccountBalanceDto?> Handle(GetClearingAccountBalanceQuery request, CancellationToken cancellationToken)
    {
        // Wraps the raw Guid in the typed id the repository expects.
        var mpId = MarketplaceAccountId.From(request.MarketplaceAccountId);
        var account = await _marketplaceAccountRepository.GetByIdAsync(mpId, cancellationToken);
        if (account == null)
            return null;

        var clearingAccount = await _accountRepository.GetByIdAsync(account.ClearingAccountId, cancellationToken);
        if (clearingAccount == null)
            return null;

        return new Marketplace.DTOs.ClearingAccountBalanceDto
        {
            AccountId = clearingAccount.Id.Value,
            AccountName = clearingAccount.Name,
            Balance = clearingAccount.CurrentBalance.Amount,
            CurrencyCode = clearingAccount.CurrentBalance.Currency.Code
        };
    }
}
