/*
 * Fetches investment transactions through one of several repository queries, chosen by which
 * filters are set, and then maps each one to a DTO with its account name. The filters are checked
 * in a fixed priority order, so only the first matching combination applies and any other filters
 * that are set are ignored. Account names are loaded with one repository call per distinct account
 * and then looked up per transaction. Security symbol and name come from each transaction's
 * Security property rather than from a separate lookup.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetInvestmentTransactions;

public class GetInvestmentTransactionsQueryHandler : IRequestHandler<GetInvestmentTransactionsQuery, IReadOnlyList<InvestmentTransactionDto>>
{
    private readonly IInvestmentTransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;

    public GetInvestmentTransactionsQueryHandler(
        IInvestmentTransactionRepository transactionRepository,
        IAccountRepository accountRepository)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
    }

    public async Task<IReadOnlyList<InvestmentTransactionDto>> Handle(GetInvestmentTransactionsQuery request, CancellationToken cancellationToken)
    {
        IReadOnlyList<InvestmentTransaction> transactions;

        // Priority example: AccountId with both dates uses the date range even if Limit is set.
        // AccountId with only StartDate skips the date entirely and falls to the Limit or plain
        // account branch. SecurityId is used only when AccountId is absent.
        if (request.AccountId.HasValue && request.StartDate.HasValue && request.EndDate.HasValue)
        {
            var accountId = new AccountId(request.AccountId.Value);
            transactions = await _transactionRepository.GetByAccountAndDateRangeAsync(
                accountId, request.StartDate.Value, request.EndDate.Value, cancellationToken);
        }
        else if (request.AccountId.HasValue && request.Limit.HasValue)
        {
            var accountId = new AccountId(request.AccountId.Value);
            transactions = await _transactionRepository.GetRecentAsync(accountId, request.Limit.Value, cancellationToken);
        }
        else if (request.AccountId.HasValue)
        {
            var accountId = new AccountId(request.AccountId.Value);
            transactions = await _transactionRepository.GetByAccountAsync(accountId, cancellationToken);
        }
        else if (request.SecurityId.HasValue)
        {
            var securityId = new SecurityId(request.SecurityId.Value);
            transactions = await _transactionRepository.GetBySecurityAsync(securityId, cancellationToken);
        }
        else
        {
            // Default: return all transactions
            var accountId = request.AccountId.HasValue ? new AccountId(request.AccountId.Value) : null;
            // This branch is reached only when AccountId is null, so accountId is always null here
            // and the repository receives no account filter.
            transactions = await _transactionRepository.GetWithSecuritiesAsync(accountId, cancellationToken);
        }

        // Get account names for all transactions
        var accountIds = transactions.Select(t => t.AccountId).Distinct().ToList();
        // Accounts that are not found get no entry here, so their transactions show "Unknown"
        // through GetValueOrDefault below.
        var accountNames = new Dictionary<AccountId, string>();
        foreach (var accountId in accountIds)
        {
            var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
            if (account is not null)
            {
                accountNames[accountId] = account.Name;
            }
        }

        // Shares keeps the signed Quantity and Type carries the raw transaction type. The
        // single-transaction query instead applies Math.Abs and maps the type to Action.
        return transactions.Select(t => new InvestmentTransactionDto
        {
            Id = t.Id.Value,
            AccountId = t.AccountId.Value,
            AccountName = accountNames.GetValueOrDefault(t.AccountId, "Unknown"),
            Date = t.Date,
            SecurityId = t.SecurityId?.Value,
            Symbol = t.Security?.Symbol,
            SecurityName = t.Security?.Name,
            Type = t.Type,
            Name = t.Name,
            Shares = t.Quantity,
            PricePerShare = t.Price,
            Commission = t.Fees?.Amount,
            Amount = t.Amount.Amount,
            CurrencyCode = t.Amount.Currency.Code,
            Memo = t.Notes,
        }).ToList();
    }
}
