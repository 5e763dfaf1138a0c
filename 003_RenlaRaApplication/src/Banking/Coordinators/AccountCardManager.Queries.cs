/*
 * Builds one account card per bank account summary, in summary order. Each card merges that
 * summary with three other sources, all keyed by account id: the full account list from the
 * mediator, a per-account balance breakdown, and the balance and sync date of the first linked
 * bank account. Any of those extra sources may be missing for an account. If any step throws, the
 * error is logged and the caller gets an empty list instead of a partial one.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Queries.GetAccountBalanceBreakdown;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking.ValueObjects;
using RenlaRa.Domain.Banking;
using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Coordinators;

public class AccountCardManager : IAccountCardManager
{
    private readonly IBankAccountSummaryService _summaryService;
    private readonly IMediator _mediator;
    private readonly ILinkedBankAccountRepository _linkedAccountRepository;
    private readonly ILogger<AccountCardManager> _logger;

    public AccountCardManager(
        IBankAccountSummaryService summaryService,
        IMediator mediator,
        ILinkedBankAccountRepository linkedAccountRepository,
        ILogger<AccountCardManager> logger)
    {
        _summaryService = summaryService;
        _mediator = mediator;
        _linkedAccountRepository = linkedAccountRepository;
        _logger = logger;
    }

    public async Task<IReadOnlyList<AccountCardDto>> GetAllCardsAsync(CancellationToken ct = default)
    {
        try
        {
            var summaries = await _summaryService.GetAllSummariesAsync(ct);
            var accounts = await _mediator.Send(new GetAllAccountsQuery(false, false), ct);
            // A repeated account id makes ToDictionary throw, which the catch turns into an empty
            // result.
            var accountLookup = accounts.ToDictionary(a => a.Id);

            // Select is lazy, so the breakdown queries start only when WhenAll enumerates them,
            // and then run concurrently, one per summary.
            var balanceTasks = summaries.Select(s =>
                _mediator.Send(new GetAccountBalanceBreakdownQuery(s.AccountId.Value), ct));
            var breakdowns = await Task.WhenAll(balanceTasks);
            // Two breakdowns with the same AccountId would also throw here and empty the whole
            // result.
            var balanceLookup = breakdowns.ToDictionary(b => b.AccountId);

            var bankBalanceLookup = new Dictionary<Guid, decimal?>();
            var syncDateLookup = new Dictionary<Guid, DateTime?>();
            // Unlike the breakdowns, these repository calls are awaited one at a time. Every
            // summary gets an entry, null when no linked account exists.
            foreach (var summary in summaries)
            {
                var linkedAccounts = await _linkedAccountRepository.GetByInternalAccountAsync(
                    new Domain.Accounts.AccountId(summary.AccountId.Value), ct);
                // Only the first linked account counts; any others for the same internal account
                // are ignored.
                var linked = linkedAccounts.FirstOrDefault();
                bankBalanceLookup[summary.AccountId.Value] = linked?.CurrentBalance;
                syncDateLookup[summary.AccountId.Value] = linked?.LastSyncDate;
            }

            // A failed TryGetValue leaves its out variable null, so MapToDto applies its defaults
            // rather than skipping the card.
            return summaries.Select(s =>
            {
                accountLookup.TryGetValue(s.AccountId.Value, out var accountInfo);
                balanceLookup.TryGetValue(s.AccountId.Value, out var balanceBreakdown);
                bankBalanceLookup.TryGetValue(s.AccountId.Value, out var bankBalance);
                syncDateLookup.TryGetValue(s.AccountId.Value, out var lastSyncDate);
                return MapToDto(s, accountInfo, balanceBreakdown, bankBalance, lastSyncDate);
            }).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading account cards");
            return Array.Empty<AccountCardDto>();
        }
    }

    /// <summary>
    /// Cleared balance falls back to the summary balance, so a 250.00 account with no breakdown
    /// shows 250.00 cleared. A linked sync date both replaces the summary's timestamp and forces
    /// the status to "Connected".
    /// </summary>
    private static AccountCardDto MapToDto(
        BankAccountSummary summary,
        Accounts.DTOs.AccountSummaryDto? accountInfo,
        Accounts.DTOs.AccountBalanceBreakdownDto? balanceBreakdown,
        decimal? bankReportedBalance,
        DateTime? lastSyncDate = null) =>
        new()
        {
            AccountId = summary.AccountId.Value,
            AccountName = summary.Name,
            Balance = summary.Balance.Amount,
            BankReportedBalance = bankReportedBalance,
            ClearedBalance = balanceBreakdown?.BankClearedBalance ?? summary.Balance.Amount,
            PendingTransactionBalance = summary.PendingAmount.Amount,
            PendingCount = summary.PendingCount,
            UncategorizedCount = summary.UncategorizedCount,
            LastSyncedAt = lastSyncDate ?? summary.LastSyncedAt,
            SyncStatus = lastSyncDate.HasValue ? "Connected" : summary.SyncStatus.ToString(),
            AccountType = accountInfo?.AccountType ?? "Checking",
            InstitutionName = accountInfo?.InstitutionName,
            AccountNumberMasked = accountInfo?.AccountNumberMasked,
            Notes = accountInfo?.Notes,
            UsageType = accountInfo?.UsageType ?? "Personal",
            IncludeInNetWorth = accountInfo?.IncludeInNetWorth ?? true,
            NegateStatementAmounts = accountInfo?.NegateStatementAmounts ?? false
        };
}
