/*
 * Builds the account cards shown on the banking tabs and turns the duplicate-review dialog into an
 * awaitable step of a bank sync. LoadAccountTabsAsync turns each account from the card manager
 * into a card view model. When there is more than one account it puts a combined card in front,
 * then filters the cards and checks whether banks need syncing. ShowDuplicateReviewDialogAsync
 * hides the sync progress dialog, opens the review dialog and waits until the dialog's apply or
 * cancel callback completes a TaskCompletionSource.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Coordinators;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Domain.Entities;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel : ViewModelBase, RenlaRa.Desktop.Services.INavigationAware, RenlaRa.Desktop.Services.ICacheableViewModel
{
    /// <summary>
    /// Rebuilds the card list from scratch; clearing first stops repeated loads from piling up
    /// duplicate cards.
    /// </summary>
    private async Task LoadAccountTabsAsync()
    {
        _allAccountCards.Clear();
        var accounts = await _accountCardManager.GetAllCardsAsync();
        foreach (var account in accounts)
        {
            // BankBalance falls back to the computed Balance when the bank reported nothing, while
            // HasBankBalance and IsLinkedToSimpleFin both come only from whether a bank-reported
            // balance exists.
            _allAccountCards.Add(new BankAccountCardViewModel
            {
                AccountId = account.AccountId,
                AccountName = account.AccountName,
                AccountMask = account.AccountNumberMasked ?? "",
                AccountType = account.AccountType,
                BankBalance = account.BankReportedBalance ?? account.Balance,
                HasBankBalance = account.BankReportedBalance.HasValue,
                IsLinkedToSimpleFin = account.BankReportedBalance.HasValue,
                CalculatedBalance = account.Balance,
                ClearedBalance = account.ClearedBalance,
                PendingBalance = account.PendingTransactionBalance,
                PendingCount = account.PendingCount,
                LastSyncDate = account.LastSyncedAt,
                InstitutionName = account.InstitutionName,
                Notes = account.Notes,
                UsageType = account.UsageType,
                IncludeInNetWorth = account.IncludeInNetWorth,
                NegateStatementAmounts = account.NegateStatementAmounts
            });
        }

        // Add "All Accounts" card at the beginning
        if (_allAccountCards.Count > 1)
        {
            // The sums run before the insert, so the combined card never counts itself; for
            // example, cards with bank balances 100 and -40 give 60. This card is identified by
            // Guid.Empty.
            var allAccountsCard = new BankAccountCardViewModel
            {
                AccountId = Guid.Empty,
                AccountName = "All Accounts",
                AccountMask = "",
                AccountType = "All",
                BankBalance = _allAccountCards.Sum(c => c.BankBalance),
                CalculatedBalance = _allAccountCards.Sum(c => c.CalculatedBalance),
                PendingCount = _allAccountCards.Sum(c => c.PendingCount)
            };
            _allAccountCards.Insert(0, allAccountsCard);
        }

        FilterAccountCards();

        // Check if banks need syncing
        await CheckBankSyncStatusAsync();
    }

    /// <summary>
    /// Returns the chosen decisions on apply, and null on cancel or if opening the dialog throws.
    /// </summary>
    private async Task<IReadOnlyList<DuplicateReviewDecision>?> ShowDuplicateReviewDialogAsync(
        IReadOnlyList<DuplicateReviewItem> reviewItems,
        Guid internalAccountId)
    {
        _logger?.LogDebug("[BankSync] ShowDuplicateReviewDialogAsync with {Count} items", reviewItems.Count);

        // The completion source bridges the dialog's callbacks to this await, so the caller stays
        // suspended until the user acts.
        var tcs = new TaskCompletionSource<IReadOnlyList<DuplicateReviewDecision>?>();

        try
        {
            // The progress dialog is closed first so that the review dialog is the only one open.
            IsSyncProgressDialogOpen = false;
            // The account name is empty when there is no progress dialog or none of its accounts
            // matches the id.
            var accountName = SyncProgressDialog?.Accounts.FirstOrDefault(a => a.InternalAccountId == internalAccountId)?.DisplayName ?? string.Empty;

            DuplicateReviewDialog = new DuplicateReviewDialogViewModel
            {
                AccountName = accountName,
                OnApply = decisions =>
                {
                    _logger?.LogDebug("[BankSync] OnApply called");
                    IsDuplicateReviewDialogOpen = false;
                    // TrySetResult makes a second callback a no-op instead of throwing on an
                    // already completed task.
                    tcs.TrySetResult(decisions);
                },
                OnCancelled = () =>
                {
                    _logger?.LogDebug("[BankSync] OnCancelled called");
                    IsDuplicateReviewDialogOpen = false;
                    tcs.TrySetResult(null);
                }
            };
            DuplicateReviewDialog.Initialize(reviewItems);
            IsDuplicateReviewDialogOpen = true;
            _logger?.LogDebug("[BankSync] Duplicate review dialog opened");

            return await tcs.Task;
        }
        catch (Exception ex)
        {
            // Failures are reported as null, so callers handle them the same way as a cancel.
            _logger?.LogError(ex, "[BankSync] Failed to show duplicate review dialog: {Message}", ex.Message);
            return null;
        }
    }
}
