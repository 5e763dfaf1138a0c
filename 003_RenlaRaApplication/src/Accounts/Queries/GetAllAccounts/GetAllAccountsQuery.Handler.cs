/*
 * Lists accounts filtered by status and sorted for display, then adds live balances when the
 * optional services are present. The handler loads all accounts, keeps those the query's flags
 * allow and maps them to summary DTOs. If a balance service was injected, it replaces each DTO
 * with a copy carrying computed current and reconciled balances plus linked bank data. Failures in
 * the balance step are logged as warnings and the mapped DTOs are still returned.
 */
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Services;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Accounts.Queries.GetAllAccounts;

// GetAllAccountsQuery (IncludeClosed, IncludeArchived) is declared once, in GetAllAccountsQuery.cs.

/// <summary>
/// Handler for GetAllAccountsQuery.
/// </summary>
public class GetAllAccountsQueryHandler : IRequestHandler<GetAllAccountsQuery, IReadOnlyList<AccountSummaryDto>>
{
    private readonly IAccountRepository _accountRepository;
    /// <summary>
    /// Both optional dependencies default to null in the constructor. Without the balance service
    /// the balance step is skipped, and without the linked-account repository the bank fields stay
    /// empty.
    /// </summary>
    private readonly IAccountBalanceService? _balanceService;
    private readonly ILinkedBankAccountRepository? _linkedBankAccountRepository;
    private readonly IMapper _mapper;
    private readonly ILogger<GetAllAccountsQueryHandler> _logger;

    public GetAllAccountsQueryHandler(
        IAccountRepository accountRepository,
        IMapper mapper,
        ILogger<GetAllAccountsQueryHandler> logger,
        IAccountBalanceService? balanceService = null,
        ILinkedBankAccountRepository? linkedBankAccountRepository = null)
    {
        _accountRepository = accountRepository;
        _mapper = mapper;
        _logger = logger;
        _balanceService = balanceService;
        _linkedBankAccountRepository = linkedBankAccountRepository;
    }

    public async Task<IReadOnlyList<AccountSummaryDto>> Handle(
        GetAllAccountsQuery query,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug(
            "Getting all accounts with IncludeClosed={IncludeClosed}, IncludeArchived={IncludeArchived}",
            query.IncludeClosed, query.IncludeArchived);

        var accounts = await _accountRepository.GetAllAsync(cancellationToken);

        // Active accounts are always kept. Closed ones are kept only when IncludeClosed is set,
        // Archived ones only when IncludeArchived is set, and any other status is dropped. For
        // example, IncludeClosed=true with IncludeArchived=false yields Active and Closed
        // accounts, ordered by DisplayOrder then Name.
        var filteredAccounts = accounts
            .Where(a => a.Status == AccountStatus.Active ||
                       (query.IncludeClosed && a.Status == AccountStatus.Closed) ||
                       (query.IncludeArchived && a.Status == AccountStatus.Archived))
            .OrderBy(a => a.DisplayOrder)
            .ThenBy(a => a.Name)
            .ToList();

        var result = _mapper.Map<List<AccountSummaryDto>>(filteredAccounts);

        // Calculate balances in batch for all accounts
        if (_balanceService != null)
        {
            try
            {
                var balances = await _balanceService.CalculateAllBalancesAsync(cancellationToken);
                var reconciledBalances = await _balanceService.CalculateAllReconciledBalancesAsync(cancellationToken);

                // Get linked bank account balances
                var bankBalances = new Dictionary<Guid, decimal>();
                // Holds every internal account that has a link, even when the bank reported no
                // balance. HasBankConnection can therefore be true while BankBalance is null.
                var linkedAccountIds = new HashSet<Guid>();

                if (_linkedBankAccountRepository != null)
                {
                    try
                    {
                        var linkedAccounts = await _linkedBankAccountRepository.GetAllAsync(cancellationToken);
                        foreach (var linkedAccount in linkedAccounts)
                        {
                            if (linkedAccount.InternalAccountId != null)
                            {
                                linkedAccountIds.Add(linkedAccount.InternalAccountId.Value);
                                if (linkedAccount.CurrentBalance != null)
                                {
                                    bankBalances[linkedAccount.InternalAccountId.Value] =
                                        linkedAccount.CurrentBalance.Value;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here keeps only the entries added before it. The balance
                        // overlay still runs, and accounts not yet recorded show no bank balance
                        // or connection.
                        _logger.LogWarning(ex, "Error loading linked bank accounts for balance display");
                    }
                }

                for (int i = 0; i < result.Count; i++)
                {
                    var account = result[i];
                    // An account missing from a balance map gets the default of that map's value
                    // type instead of failing.
                    balances.TryGetValue(account.Id, out var currentBalance);
                    reconciledBalances.TryGetValue(account.Id, out var reconciledBalance);

                    // Get bank balance and calculate difference
                    var hasBankBalance = bankBalances.TryGetValue(account.Id, out var bankBalance);

                    // DTOs are records, so each entry is replaced by a modified copy. With a
                    // current balance of 120 and a bank balance of 100, Difference is 20. With no
                    // bank balance, both BankBalance and Difference are null.
                    result[i] = account with
                    {
                        CurrentBalance = currentBalance,
                        ReconciledBalance = reconciledBalance,
                        BankBalance = hasBankBalance ? bankBalance : null,
                        Difference = hasBankBalance ? currentBalance - bankBalance : null,
                        HasBankConnection = linkedAccountIds.Contains(account.Id)
                    };
                }
            }
            catch (Exception ex)
            {
                // If either batch calculation throws, no DTO has been replaced yet, so the
                // mapper's values are returned.
                _logger.LogWarning(ex, "Error calculating batch balances, using stored balances");
            }
        }
        else
        {
            _logger.LogWarning("IAccountBalanceService not available, using stored balances which may be stale");
        }

        return result;
    }
}
