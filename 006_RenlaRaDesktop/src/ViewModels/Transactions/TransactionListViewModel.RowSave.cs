/*
 * Holds three pieces: a picker item that maps an account type string to an icon and a hex colour,
 * the inline row-save command of the transaction list, and a record that picks the two amount
 * column headers from an account type. SaveRowAsync hands split lines to SaveSplitRowAsync. It
 * creates new rows with a create command. For existing rows it builds an update request along one
 * of three paths, chosen by reconciled status and by whether the date or amount changed, and asks
 * for confirmations that can cancel the edit. After a successful send it marks the row saved and
 * invalidates caches. Then it either reloads every transaction or patches the cached total and the
 * running balances in place, while any failure rolls the row back with CancelEdit and reports the
 * error.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using RenlaRa.Application.Accounts.Queries;
using RenlaRa.Application.Categories.Queries;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.Commands.DeleteTransaction;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.GetTransactionById;
using RenlaRa.Application.Transactions.Queries.GetTransactionSummary;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.Models;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using RenlaRa.Desktop.Views.Dialogs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;
using DataGridSelectionMode = Avalonia.Controls.DataGridSelectionMode;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// Item for the account filter picker.
/// </summary>
public class AccountFilterItem
{
    public Guid? Id { get; init; }
    /// <summary>
    /// Has no initializer. A null AccountType matches no string constant in either switch below, so
    /// it falls through to the default arms, the same as any unrecognised or differently cased
    /// name.
    /// </summary>
    public string AccountType { get; init; }
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// The match is exact and case-sensitive. Several types share one icon, and all nine
    /// investment-style types share the single chart icon in one combined arm.
    /// </summary>
    public Symbol AccountIcon => AccountType switch
    {
        "Checking" => Symbol.Wallet,
        "Savings" => Symbol.Savings,
        "Cash" => Symbol.Money,
        "MoneyMarket" => Symbol.Wallet,
        "CreditCard" => Symbol.Payment,
        "LineOfCredit" => Symbol.Payment,
        "Mortgage" => Symbol.Home,
        "AutoLoan" => Symbol.VehicleCar,
        "StudentLoan" => Symbol.HatGraduation,
        "PersonalLoan" => Symbol.Handshake,
        "HELOC" => Symbol.Home,
        "RothIRA" or "Plan529" or "Account401k" or "Account403b" or "CryptoWallet" or "Brokerage"
            or "TraditionalIRA" or "HSA" or "RSU" => Symbol.ChartMultiple,
        "RealEstate" => Symbol.Building,
        "Vehicle" => Symbol.VehicleCar,
        "OtherAsset" => Symbol.Box,
        "AccountsReceivable" => Symbol.MoneyHand,
        "AccountsPayable" => Symbol.MoneyHand,
        _ => Symbol.Money
    };

    /// <summary>
    /// Returns a "#RRGGBB" string rather than a brush. Some types share a value: Account401k and
    /// Account403b, TraditionalIRA and RSU, Plan529 and AccountsReceivable. The default grey covers
    /// null and unknown types.
    /// </summary>
    public string AccountIconColor => AccountType switch
    {
        "Checking" => "#10B981",
        "Savings" => "#059669",
        "Cash" => "#22C55E",
        "MoneyMarket" => "#14B8A6",
        "CreditCard" => "#F97316",
        "LineOfCredit" => "#EA580C",
        "Mortgage" => "#EF4444",
        "AutoLoan" => "#F43F5E",
        "StudentLoan" => "#EC4899",
        "PersonalLoan" => "#DB2777",
        "HELOC" => "#BE185D",
        "Brokerage" => "#3B82F6",
        "TraditionalIRA" => "#6366F1",
        "RothIRA" => "#8B5CF6",
        "Account401k" => "#A855F7",
        "Account403b" => "#A855F7",
        "Plan529" => "#7C3AED",
        "HSA" => "#06B6D4",
        "CryptoWallet" => "#F59E0B",
        "RSU" => "#6366F1",
        "RealEstate" => "#78716C",
        "Vehicle" => "#64748B",
        "OtherAsset" => "#9CA3AF",
        "AccountsReceivable" => "#7C3AED",
        "AccountsPayable" => "#C026D3",
        _ => "#6B7280"
    };
}

public partial class TransactionListViewModel
{
    /// <summary>
    /// The RelayCommand attribute has the toolkit generate a SaveRowCommand that wraps this method,
    /// and the command passes its parameter in as the row.
    /// </summary>
    [RelayCommand]
    private async Task SaveRowAsync(TransactionRowViewModel row)
    {
        // Split line save
        if (row.IsSplitLineDisplay)
        {
            // The return is needed so that a split line never reaches the create or update logic
            // below.
            await SaveSplitRowAsync(row);
            return;
        }

        try
        {
            // These flags are captured before anything is sent because MarkAsSaved later resets
            // the row's original values. transferChanged and wasTransfer, together with isNewRow,
            // later decide whether a full reload replaces the in-place total patch.
            var isNewRow = row.IsNewRow;
            var transferChanged = row.TransferAccountId != row.OriginalTransferAccountId;
            var wasTransfer = row.OriginalIsTransfer && !row.IsTransfer;
            var amountChanged = row.Amount != row.OriginalAmount;
            var originalAmount = row.OriginalAmount;

            // A new row is created without any transfer account, and its category is dropped when
            // it is marked as a transfer. The date is converted to a DateOnly, so any time of day
            // is discarded.
            if (row.IsNewRow)
            {
                // Create new transaction
                var request = new CreateTransactionRequest
                {
                    AccountId = row.AccountId,
                    Date = DateOnly.FromDateTime(row.Date),
                    Amount = row.Amount,
                    Payee = row.Payee,
                    CategoryId = row.IsTransfer ? null : row.CategoryId,
                    Memo = row.Memo,
                    CheckNumber = row.CheckNumber,
                    BusinessType = row.IsBusiness ? BusinessType.Business : BusinessType.Personal
                };

                var command = new CreateTransactionCommand(request);
                // Exceptions thrown by the create or update handler propagate to the catch blocks
                // at the end of this method, so MarkAsSaved and the cache steps are skipped on
                // failure.
                await _mediator.Send(command);

                // This is cleared only after the send returns, so a create that throws never
                // reaches this line.
                row.IsNewRow = false;
            }
            else
            {
                // Update existing transaction
                var allowReconciledModification = false;
                // Each of the three branches below assigns this before the shared send, which the
                // compiler's definite-assignment check requires.
                UpdateTransactionRequest updateRequest;

                // Detect reconciled structural changes
                var isReconciledWithStructuralChange = row.IsReconciled
                    && (row.Date != row.OriginalDate || row.Amount != row.OriginalAmount);

                LogInfo(
                    "[InlineSave] TransactionId={TransactionId}, Payee={Payee}, IsReconciled={IsReconciled}, " +
                    "isReconciledWithStructuralChange={IsReconciledWithStructuralChange}, " +
                    "DateChanged={DateChanged}, AmountChanged={AmountChanged}, UnlockSetting={UnlockSetting}",
                    row.Id, row.Payee, row.IsReconciled, isReconciledWithStructuralChange,
                    row.Date != row.OriginalDate, row.Amount != row.OriginalAmount, IsReconciledEditingUnlocked);

                // There are three paths: reconciled with neither date nor amount changed,
                // reconciled with either changed, and not reconciled. For example, a reconciled
                // row whose memo alone was edited takes this first path and leaves
                // allowReconciledModification false.
                if (row.IsReconciled && !isReconciledWithStructuralChange)
                {
                    // Reconciled with NO structural changes → metadata-only path

                    // Check for transfer match when the transfer account was changed
                    Guid? matchedTransferId = null;
                    // On this path the match lookup runs only when the transfer account actually
                    // changed. The other two paths look it up whenever a transfer account is set.
                    if (row.IsTransfer && row.TransferAccountId != null
                        && row.TransferAccountId != row.OriginalTransferAccountId)
                    {
                        matchedTransferId = await CheckForTransferMatchInlineAsync(row);
                        // Guid.Empty is treated as the user cancelling. A null result means no
                        // match was chosen, and the save continues with TransferMatchTransactionId
                        // left null.
                        if (matchedTransferId.HasValue && matchedTransferId.Value == Guid.Empty)
                        {
                            // Cancelled
                            row.CancelEdit();
                            // Returning here skips the send, MarkAsSaved and every cache or reload
                            // step, leaving the row's edits undone by CancelEdit.
                            return;
                        }
                    }

                    // Transfer unlink confirmation for reconciled transactions
                    if (row.OriginalIsTransfer && !row.IsTransfer)
                    {
                        // This runs only when a row that was a transfer has been switched off
                        // transfer. Declining reverts the row and sends nothing.
                        var unlinkConfirmed = await ShowConfirmationAsync(
                            "Unlink Transfer",
                            "This will unlink the transfer pair. The paired transaction will be unlinked " +
                            "(or deleted if not reconciled/imported). Continue?",
                            "Unlink");
                        if (!unlinkConfirmed)
                        {
                            row.CancelEdit();
                            return;
                        }
                    }

                    // Send update command (metadata-only path — NO status/structural fields)
                    updateRequest = new UpdateTransactionRequest
                    {
                        Payee = string.IsNullOrWhiteSpace(row.Payee) ? null : row.Payee,
                        CategoryId = row.IsTransfer ? null : row.CategoryId,
                        Memo = row.Memo,
                        CheckNumber = row.CheckNumber,
                        TransferAccountId = row.IsTransfer ? row.TransferAccountId : null,
                        TransferMatchTransactionId = matchedTransferId,
                        BusinessType = row.IsBusiness ? BusinessType.Business : BusinessType.Personal
                    };
                    // The request above leaves Date and Amount unset, so only descriptive and
                    // transfer fields travel with the command on this path.
                    LogInfo(
                        "[InlineSave] PATH=MetadataOnly — No status or structural fields sent");
                    // allowReconciledModification stays false
                }
                else if (isReconciledWithStructuralChange)
                {
                    // Reconciled with structural changes (date, amount) → full path
                    var modConfirmed = await ShowConfirmationAsync(
                        "Modify Reconciled Transaction?",
                        "This transaction has been reconciled. Editing it may cause your bank " +
                        "reconciliation to no longer balance.\n\nYou are responsible for any discrepancies.",
                        "Continue");
                    // The reconciled warning is confirmed before any transfer-match prompt, so
                    // declining here cancels the save without showing a second dialog.
                    if (!modConfirmed)
                    {
                        row.CancelEdit();
                        return;
                    }
                    // This is the only place the flag becomes true, and it is passed into the
                    // update command.
                    allowReconciledModification = true;

                    // Check for transfer match
                    Guid? matchedTransferId = null;
                    // Unlike the metadata path, this lookup runs even when the transfer account is
                    // unchanged, as long as the row is a transfer with an account set.
                    if (row.IsTransfer && row.TransferAccountId != null)
                    {
                        matchedTransferId = await CheckForTransferMatchInlineAsync(row);
                        if (matchedTransferId.HasValue && matchedTransferId.Value == Guid.Empty)
                        {
                            // Cancelled
                            row.CancelEdit();
                            return;
                        }
                    }

                    // Unlink confirmation
                    if (row.OriginalIsTransfer && !row.IsTransfer)
                    {
                        var unlinkConfirmed = await ShowConfirmationAsync(
                            "Unlink Transfer",
                            "This will unlink the transfer pair. The paired transaction will be deleted " +
                            "(unless reconciled). Continue?",
                            "Unlink");
                        if (!unlinkConfirmed)
                        {
                            row.CancelEdit();
                            return;
                        }
                    }

                    // Send update command with ALL field values from the row
                    updateRequest = new UpdateTransactionRequest
                    {
                        Date = DateOnly.FromDateTime(row.Date),
                        Amount = row.Amount,
                        Payee = string.IsNullOrWhiteSpace(row.Payee) ? null : row.Payee,
                        CategoryId = row.IsTransfer ? null : row.CategoryId,
                        Memo = row.Memo,
                        CheckNumber = row.CheckNumber,
                        BusinessType = row.IsBusiness ? BusinessType.Business : BusinessType.Personal,
                        // Include transfer assignment
                        TransferAccountId = row.IsTransfer ? row.TransferAccountId : null,
                        TransferMatchTransactionId = matchedTransferId
                    };
                }
                else
                {
                    // Not reconciled → no confirmation needed

                    // Check for transfer match when a transfer account is set
                    Guid? matchedTransferId = null;

                    // The same match-or-cancel rule applies here: Guid.Empty cancels the edit,
                    // while null or a real id continues with the save.
                    if (row.IsTransfer && row.TransferAccountId != null)
                    {
                        matchedTransferId = await CheckForTransferMatchInlineAsync(row);
                        if (matchedTransferId.HasValue && matchedTransferId.Value == Guid.Empty)
                        {
                            // Cancelled
                            row.CancelEdit();
                            return;
                        }
                    }

                    // Check for unlink confirmation when transfer is being removed
                    if (row.OriginalIsTransfer && !row.IsTransfer)
                    {
                        // Declining reverts the row through CancelEdit and returns before the
                        // update command is built.
                        var unlinkConfirmed = await ShowConfirmationAsync(
                            "Unlink Transfer",
                            "This will unlink the transfer pair. " +
                            "The paired transaction will be deleted (unless reconciled). Continue?",
                            "Unlink");
                        if (!unlinkConfirmed)
                        {
                            row.CancelEdit();
                            return;
                        }
                    }

                    // Send update command with ALL field values
                    updateRequest = new UpdateTransactionRequest
                    {
                        Date = DateOnly.FromDateTime(row.Date),
                        Amount = row.Amount,
                        Payee = string.IsNullOrWhiteSpace(row.Payee) ? null : row.Payee,
                        CategoryId = row.IsTransfer ? null : row.CategoryId,
                        Memo = row.Memo,
                        CheckNumber = row.CheckNumber,
                        BusinessType = row.IsBusiness ? BusinessType.Business : BusinessType.Personal,
                        // Include transfer assignment for the handler to process
                        TransferAccountId = row.IsTransfer ? row.TransferAccountId : null,
                        // Include matched transfer ID if user selected one
                        TransferMatchTransactionId = matchedTransferId
                    };
                }

                LogInfo(
                    "[InlineSave] Sending UpdateTransactionCommand: TransactionId={TransactionId}, " +
                    "AllowReconciledMod={AllowReconciledMod}", row.Id, allowReconciledModification);

                // One command covers all three paths. Only the reconciled-with-structural-change
                // path sends it with true.
                var updateCommand = new UpdateTransactionCommand(row.Id, updateRequest, allowReconciledModification);
                await _mediator.Send(updateCommand);
            }

            // This is reached only after a create or update has been sent without throwing.
            row.MarkAsSaved();

            // Invalidate caches so dashboard/category reports reflect updated data
            _cacheInvalidationService?.InvalidateAll($"InlineEdit");

            // A new row, a changed transfer account, or a removed transfer forces a full reload.
            // For example, a payee-only edit on a plain row gives false and takes the in-place
            // branch.
            var fullReload = transferChanged || wasTransfer || isNewRow;
            if (fullReload)
            {
                // The data cache is cleared before the forced load so that the reload does not
                // reuse rows held from before the save.
                _dataCache.Invalidate();
                await LoadTransactionsAsync(forceReload: true);
            }
            else
            {
                // Simple update — no transfer impact, skip DB reload
                _needsReload = false; // Prevent next EnsureDataLoadedAsync from reloading from DB
                if (amountChanged)
                {
                    // Apply only the delta to the cached total so no query is needed. Example: an
                    // amount edited from -40.00 to -55.00 adds -15.00 to the total. This uses the
                    // pre-edit amount captured before saving, because MarkAsSaved resets
                    // OriginalAmount.
                    _dataCache.ServerTotalAmount += row.Amount - originalAmount;
                    // Keeps the field in step with the cache value that was just adjusted.
                    _serverTotalAmount = _dataCache.ServerTotalAmount;
                }
                // This also runs when the amount did not change, so a date-only edit still passes
                // through the balance recalculation.
                RecalculateRunningBalances();
                // The call is not awaited, so the save reports success without waiting for it, and
                // this method does not observe any error it raises.
                RefreshAssistantCountAsync(); // Fire-and-forget — keep UI responsive during rapid saves
            }

            LogInfo("[InlineSave] SUCCESS — Transaction saved inline: {TransactionId}, fullReload={FullReload}",
                row.Id, fullReload);
        }
        catch (ConflictException cex)
        {
            // A conflict from the handler reverts the row's edits and shows the handler's message
            // under a reconciled-specific title.
            row.CancelEdit();
            ShowWarning(cex.Message, "Cannot Modify Reconciled Transaction");
            LogWarning("Conflict saving transaction inline {TransactionId}: {Message}", row.Id, cex.Message);
        }
        catch (ValidationException vex)
        {
            row.CancelEdit();
            // Flattens every message of every entry into one line. For example, entries holding
            // "Amount required" and "Date invalid" give "Amount required; Date invalid".
            var errorMessage = string.Join("; ", vex.Errors.SelectMany(e => e.Value));
            ShowWarning(errorMessage);
            LogWarning("Validation failed for transaction {TransactionId}: {Message}", row.Id, errorMessage);
        }
        catch (Exception ex)
        {
            // For any other failure the row is reverted, then flagged with a "Save failed:"
            // message so that the row itself shows the error alongside the shared error handling.
            row.CancelEdit();
            row.HasValidationErrors = true;
            row.ValidationMessage = $"Save failed: {ex.Message}";
            HandleOperationError(ex, "save transaction inline");
        }
    }
}

/// <summary>
/// Column display headers for the two amount columns.
/// </summary>
public record ColumnDisplayConfig(string DebitHeader, string CreditHeader)
{
    /// <summary>
    /// Null or empty input returns the same Decrease/Increase pair as the default arm. Matching is
    /// exact and case-sensitive, so "CreditCard" gives Charge/Payment while "creditcard" falls to
    /// the default.
    /// </summary>
    public static ColumnDisplayConfig GetForAccountType(string? accountType)
    {
        if (string.IsNullOrEmpty(accountType))
            return new("Decrease", "Increase");
        return accountType switch
        {
            "Checking" or "Savings" or "Cash" or "MoneyMarket"
                => new("Payment", "Deposit"),
            "CreditCard" or "LineOfCredit"
                => new("Charge", "Payment"),
            _ => new("Decrease", "Increase")
        };
    }
}
