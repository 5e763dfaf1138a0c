/*
 * Handles transfers in the transaction register: it finds the other side of a transfer, links
 * pairs of transactions, and builds the category pick list that also offers accounts as transfer
 * targets. The two match checks send the mediator the transaction id, the target account, the
 * absolute amount and the date. They link without asking when there is one candidate or one payee,
 * and otherwise show a confirmation dialog on the main window. Each returns null to leave the
 * transaction unlinked, a candidate id to link, or Guid.Empty on cancel. The category loader
 * refills the shared _cachedCategories list, sends its category entries to the filter, and then
 * appends the accounts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.ViewModels.Transactions;

public partial class TransactionListViewModel : ViewModelBase, INavigationAware,
    ICacheableViewModel
{
    /// <summary>
    /// Editor variant. It needs both a saved transaction id and a chosen transfer account, and
    /// otherwise returns null without querying. Any exception is logged and also yields null, so
    /// the caller sees a failed lookup the same way as finding no match.
    /// </summary>
    private async Task<Guid?> CheckForTransferMatchInEditorAsync(
        TransactionEditorViewModel editor)
    {
        try
        {
            if (editor.TransactionId == null ||
                editor.TransferTargetAccountId == null) return null;

            var oppositeAmount = editor.IsExpense
                ? editor.Amount
                : editor.Amount;
            // Without an editor date, today's date is used both for the query and for the dialog.
            var date = editor.Date.HasValue
                ? DateOnly.FromDateTime(editor.Date.Value)
                : DateOnly.FromDateTime(DateTime.Today);

            var candidates = await _mediator.Send(
                new FindTransferMatchCandidatesQuery(
                    editor.TransactionId.Value,
                    editor.TransferTargetAccountId.Value,
                    Math.Abs(oppositeAmount),
                    date));

            if (candidates.Count == 0) return null;

            // Unambiguous single-candidate auto-link — no dialog, no risk of
            // surprising the user during an edit.
            if (candidates.Count == 1)
            {
                return candidates[0].TransactionId;
            }

            // Several candidates: ONLY auto-link when every candidate shares the
            // exact same payee. Any differing payee means the user has genuine
            // candidates to choose between, so keep the dialog.
            var distinctPayees = candidates
                .Select(c => (c.PayeeName ?? "").Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Payees are trimmed and compared ignoring case, and a null payee counts as empty. So
            // "Acme " and "acme" are one payee, and the first candidate is linked without a
            // dialog.
            if (distinctPayees.Count <= 1)
            {
                return candidates[0].TransactionId;
            }

            var lifetime = Avalonia.Application.Current
                ?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var mainWindow = lifetime?.MainWindow;
            // Without a classic desktop main window there is nowhere to show the dialog, so an
            // ambiguous match is treated as no match.
            if (mainWindow == null) return null;

            var accountName = editor.SelectedAccount?.Name ?? "";
            var (result, matchedGuid) =
                await TransferMatchConfirmationDialog.ShowAsync(
                    mainWindow, accountName, date, editor.Payee ?? "",
                    Math.Abs(oppositeAmount), candidates);

            return result switch
            {
                TransferMatchResult.LinkMatch => matchedGuid,
                TransferMatchResult.CreateNew => null,
                _ => Guid.Empty   // Cancel means the user backed out of this transaction
            };
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, "Failed to check for transfer match candidates in editor");
            return null;
        }
    }

    /// <summary>
    /// Follows the same flow as the editor check, using the row's own id, transfer account, amount
    /// and date. A row with no transfer account returns null before any query is sent.
    /// </summary>
    private async Task<Guid?> CheckForTransferMatchInlineAsync(
        TransactionRowViewModel row)
    {
        try
        {
            if (row.TransferAccountId == null) return null;

            var date = DateOnly.FromDateTime(row.Date);
            var candidates = await _mediator.Send(
                new FindTransferMatchCandidatesQuery(
                    row.Id, row.TransferAccountId.Value,
                    Math.Abs(row.Amount), date));

            if (candidates.Count == 0) return null;

            // Unambiguous single-candidate auto-link — no dialog, no risk of
            // surprising the user during an inline edit.
            if (candidates.Count == 1)
            {
                return candidates[0].TransactionId;
            }

            // Several candidates: ONLY auto-link when every candidate shares the
            // exact same payee. Any differing payee means the user has genuine
            // candidates to choose between, so keep the dialog.
            var distinctPayees = candidates
                .Select(c => (c.PayeeName ?? "").Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (distinctPayees.Count <= 1)
            {
                return candidates[0].TransactionId;
            }

            var lifetime = Avalonia.Application.Current
                ?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var mainWindow = lifetime?.MainWindow;
            // As in the editor check, several differing payees with no main window fall back to no
            // link.
            if (mainWindow == null) return null;

            var (result, matchedGuid) =
                await TransferMatchConfirmationDialog.ShowAsync(
                    mainWindow, row.AccountName ?? "", date,
                    row.Payee ?? "",
                    Math.Abs(row.Amount), candidates);

            return result switch
            {
                TransferMatchResult.LinkMatch => matchedGuid,
                TransferMatchResult.CreateNew => null,
                _ => Guid.Empty   // Cancel means the user backed out of this transaction
            };
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, "Failed to check for transfer match candidates inline");
            return null;
        }
    }

    /// <summary>
    /// Links exactly two checked (non-split-line) transactions as a transfer
    /// pair: the negative one as the outgoing side, the positive one as the
    /// incoming side. Any other selection is a no-op.
    /// </summary>
    private async Task LinkCheckedTransactionsAsTransferAsync()
    {
        var checkedRows = Transactions
            .Where(t => t.IsChecked && !t.IsSplitLineDisplay)
            .ToList();
        // Exactly two rows are required, and split-line display rows are left out of the count.
        if (checkedRows.Count != 2) return;

        var outgoing = checkedRows.FirstOrDefault(t => t.Amount < 0);
        var incoming = checkedRows.FirstOrDefault(t => t.Amount > 0);
        // Two negative rows, two positive rows, or a zero amount leave one side null and end here
        // with no message shown.
        if (outgoing == null || incoming == null) return;

        try
        {
            // The first argument is null, so the command gets only the two transaction ids.
            var result = await _mediator.Send(
                new ConfirmTransferMatchCommand(
                    null, outgoing.Id, incoming.Id));

            if (result.Success)
            {
                // On success the rows are updated in place rather than reloaded. Each side points
                // at the other side's account and loses its category and its AI-suggested flag.
                outgoing.IsTransfer = true;
                outgoing.TransferAccountId = incoming.AccountId;
                outgoing.Category = null;
                outgoing.CategoryId = null;
                outgoing.IsAISuggested = false;

                incoming.IsTransfer = true;
                incoming.TransferAccountId = outgoing.AccountId;
                incoming.Category = null;
                incoming.CategoryId = null;
                incoming.IsAISuggested = false;

                // The transaction cache is invalidated with the "ManualTransferLink" reason before
                // the selection is cleared and the user is told.
                _cacheInvalidationService?.InvalidateTransactions("ManualTransferLink");
                ClearSelection();
                ShowSuccess("Transactions linked as a transfer pair.", null);
                LogInfo(
                    "Linked transactions {OutgoingId} <-> {IncomingId} as transfer",
                    outgoing.Id, incoming.Id);
            }
            else
            {
                ShowWarning(result.ErrorMessage ?? "Failed to link transactions.", null);
            }
        }
        catch (Exception ex)
        {
            // Both a failed command result and a thrown exception end in user-facing feedback, the
            // first as a warning and the second through HandleOperationError.
            HandleOperationError(ex, "link transactions as transfer", true);
        }
    }

    /// <summary>
    /// Rebuilds the category pick list: categories from the database (or,
    /// if that fails, the distinct categories used by loaded transactions),
    /// followed by every other account as a transfer target.
    /// </summary>
    private async Task LoadCategoriesFromDatabaseAsync()
    {
        // The list is cleared up front, so until the method ends it holds only the entries added
        // so far.
        _cachedCategories.Clear();

        try
        {
            var categories = await _mediator.Send(
                new GetAllCategoriesQuery(false, null, null));

            foreach (var category in categories.OrderBy(c => c.FullPath))
            {
                // Database paths are rewritten with colons, so "Food > Groceries" becomes
                // "Food:Groceries". A null path falls back to the bare name.
                var fullPath = category.FullPath?.Replace(" > ", ":") ?? category.Name;
                // UsageType stays null when the stored string does not parse as a
                // CategoryUsageType.
                _cachedCategories.Add(new CategoryItem
                {
                    Name = category.Name,
                    FullPath = fullPath,
                    Id = category.Id,
                    UsageType = Enum.TryParse<CategoryUsageType>(
                        category.UsageType, out var usageType)
                        ? usageType
                        : null
                });
            }
        }
        catch (Exception ex)
        {
            Logger?.LogWarning(ex, "Failed to load categories from database, falling back to transaction data");

            // The fallback builds categories from the loaded transactions, skipping rows that are
            // transfers or have no category. When one name appears with several ids, DistinctBy
            // keeps the first one met.
            var usedCategories = _allTransactions
                .Where(t => !string.IsNullOrEmpty(t.Category) && !t.IsTransfer)
                .Select(t => new { Name = t.Category, Id = t.CategoryId })
                .DistinctBy(c => c.Name)
                .OrderBy(c => c.Name);

            foreach (var category in usedCategories)
            {
                _cachedCategories.Add(new CategoryItem
                {
                    Name = category.Name,
                    FullPath = category.Name,
                    Id = category.Id
                });
            }
        }

        // The register's category filter offers the same categories, written as the rows show them.
        var filterCategories = _cachedCategories.Select(c => FormatCategoryPath(c.FullPath) ?? c.Name).ToList();
        // The filter update runs on the UI thread. Because it happens before the accounts are
        // appended, transfer targets never appear in the category filter.
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => FilterViewModel.UpdateCategories(filterCategories));

        foreach (var account in _accountNameLookup)
        {
            // The account the register is filtered to is skipped, so it is not offered as a
            // transfer target for its own rows.
            if (_filterAccountId.HasValue && account.Key == _filterAccountId.Value)
                continue;

            // Account entries carry the account id in TransferAccountId instead of a category Id,
            // and show the name in brackets, so "Savings" becomes "[Savings]".
            _cachedCategories.Add(new CategoryItem
            {
                Name = account.Value,
                FullPath = "[" + account.Value + "]",
                TransferAccountId = account.Key,
                IsAccount = true
            });
        }
    }
}
