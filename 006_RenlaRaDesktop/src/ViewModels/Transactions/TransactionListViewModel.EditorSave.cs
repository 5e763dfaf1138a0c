/*
 * Saves the transaction editor's contents through MediatR commands, then refreshes the transaction
 * list. An existing transaction gets one of two updates. A reconciled-at-open transaction whose
 * changes touch no balance-affecting field gets a metadata-only update. Every other edit gets a
 * full update, followed by a separate splits command, and is gated by the unlock setting,
 * confirmations and a transfer-match check. A new transaction is sent as one create command that
 * carries its splits. After saving, caches are invalidated, payee bookkeeping runs with failures
 * only logged, and the list either patches the cached row in place or reloads fully; blocked and
 * cancelled paths call ResetSaveGuard.
 */
using System;
using System.Linq;
using MediatR;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Payees.Commands.CreatePayeeMaster;
using RenlaRa.Application.Payees.Commands.IncrementPayeeUsage;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Transactions
{
    public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
    {
        /// <summary>
        /// Runs as async void, so nothing propagates to the caller; every exception is caught and
        /// reported by the handlers at the end.
        /// </summary>
        private async void OnEditorSaveAsync(TransactionEditorViewModel editor)
        {
            try
            {
                // Evaluated before any command is sent. It decides whether the payee-learning
                // dialog is shown after saving: only when the editor asks for learning and had a
                // non-blank original payee.
                bool wasReconciledBeforeUpdate = editor.ShouldPromptForLearning
                    && !string.IsNullOrWhiteSpace(editor.OriginalPayeeName);

                
                // The update path needs both the editing flag and an id. An editor marked as
                // editing but without an id falls through to the create branch.
                if (editor.IsEditing && editor.TransactionId.HasValue)
                {
                    bool allowReconciledModification = false;
                    bool wasReconciledAtOpen = editor.WasReconciledAtOpen;
                    bool hasStructuralChanges = editor.HasStructuralChanges;
                    // Moving a transaction off Reconciled counts as a balance change. Example:
                    // reconciled at open, status changed to Cleared, no structural edits gives
                    // false, so the unlock check below applies.
                    bool isMetadataOnly = !hasStructuralChanges
                        && !(wasReconciledAtOpen && editor.Status != TransactionStatus.Reconciled);

                    // The per-field diagnostics are only logged; they do not affect which path is
                    // taken.
                    if (hasStructuralChanges)
                    {
                        var diag = editor.GetStructuralChangeDiagnostics();
                        LogInfo(
                            "[EditorSave] StructuralDetail: dateChanged={DateChanged} (now={NowDate}, orig={OrigDate}), amountChanged={AmountChanged} (now={NowAmount}, orig={OrigAmount}), expenseChanged={ExpenseChanged} (now={NowExpense}, orig={OrigExpense}), accountChanged={AccountChanged} (now={NowAccount}/{NowAccountName}, orig={OrigAccount})",
                            diag.DateChanged, editor.Date, diag.OriginalDate,
                            diag.AmountChanged, editor.Amount, diag.OriginalAmount,
                            diag.IsExpenseChanged, editor.IsExpense, diag.OriginalIsExpense,
                            diag.AccountChanged, editor.SelectedAccount?.Id, editor.SelectedAccount?.Name, diag.OriginalAccountId);
                    }

                    LogInfo("[EditorSave] TransactionId={TransactionId}, wasReconciled={WasReconciled}, hasStructural={HasStructural}, hasStatusChange={HasStatusChange}, isMetadataOnly={IsMetadataOnly}, editorStatus={EditorStatus}, editorAmount={EditorAmount}, editorDate={EditorDate}, editorAccount={EditorAccount}, unlockSetting={UnlockSetting}",
                        editor.TransactionId, wasReconciledAtOpen, hasStructuralChanges,
                        wasReconciledAtOpen && editor.Status != TransactionStatus.Reconciled,
                        isMetadataOnly,
                        editor.Status, editor.Amount, editor.Date, editor.SelectedAccount?.Name,
                        IsReconciledEditingUnlocked);

                    UpdateTransactionRequest dto;

                    // Only reconciled-at-open transactions take this path. Non-reconciled edits
                    // always send all fields, even when only metadata changed.
                    if (wasReconciledAtOpen && isMetadataOnly)
                    {
                        // AccountId, Date, Amount, Status and transfer fields are left unset so
                        // the balance is untouched, and allowReconciledModification stays false.
                        // CategoryId is cleared for transfers and splits, and an empty tag list is
                        // sent as null.
                        dto = new UpdateTransactionRequest
                        {
                            Payee = editor.Payee,
                            CategoryId = editor.IsTransfer || editor.IsSplit ? null : editor.SelectedCategoryId,
                            Memo = editor.Memo,
                            CheckNumber = editor.CheckNumber,
                            Reference = editor.Reference,
                            BusinessType = editor.IsBusiness ? BusinessType.Business : BusinessType.Personal,
                            TagNames = editor.Tags.Count > 0 ? editor.Tags.ToList() : null
                        };

                        LogInfo("[EditorSave] PATH=MetadataOnly — sending Payee={Payee}, Memo={Memo}, CheckNumber={CheckNumber}, Reference={Reference}, Category={Category}, Business={Business}, Tags={Tags}",
                            editor.Payee, editor.Memo, editor.CheckNumber, editor.Reference,
                            editor.Category, editor.IsBusiness, editor.Tags.Count);
                    }
                    else
                    {
                        // A reconciled transaction with structural or status changes needs the
                        // unlock setting and then an explicit confirmation. Declining either one
                        // resets the save guard and sends nothing.
                        if (wasReconciledAtOpen)
                        {
                            if (!IsReconciledEditingUnlocked)
                            {
                                LogInfo("[EditorSave] BLOCKED — reconciled + structural/status change + unlock=false");
                                editor.ResetSaveGuard();
                                ShowWarning("Cannot modify balance-affecting fields on a reconciled transaction. Enable 'Unlock Reconciled Transactions' in Settings > General to allow this.", "Cannot Modify Reconciled Transaction");
                                return;
                            }

                            var confirmed = await ShowConfirmationAsync(
                                "Modify Reconciled Transaction?",
                                "This transaction has been reconciled. Editing it may cause your bank reconciliation to no longer balance.\n\nYou are responsible for any discrepancies.",
                                "Continue");

                            if (!confirmed)
                            {
                                editor.ResetSaveGuard();
                                return;
                            }

                            // The command receives this flag so it permits changing a reconciled
                            // transaction.
                            allowReconciledModification = true;
                        }

                        Guid? updateMatchTransactionId = null;
                        // A transfer match is looked up only for a transfer that has a target
                        // account and either has no pair yet or has had its target account changed
                        // from the original.
                        if (editor.IsTransfer &&
                            editor.TransferTargetAccountId.HasValue &&
                            editor.TransactionId.HasValue &&
                            (!editor.TransferPairId.HasValue || (editor.OriginalTransferAccountId.HasValue && editor.TransferTargetAccountId.Value != editor.OriginalTransferAccountId.Value)))
                        {
                            updateMatchTransactionId = await CheckForTransferMatchInEditorAsync(editor);
                            // A returned Guid.Empty means the user cancelled the match step and
                            // the save stops. Null means no match, and the update proceeds with no
                            // match id.
                            if (updateMatchTransactionId.HasValue && updateMatchTransactionId.Value == Guid.Empty)
                            {
                                editor.ResetSaveGuard();
                                return;
                            }
                        }

                        // Turning a paired transfer into a non-transfer unlinks the pair, so it
                        // needs its own confirmation.
                        if (editor.TransferPairId.HasValue && !editor.IsTransfer)
                        {
                            var unlinkConfirmed = await ShowConfirmationAsync(
                                "Unlink Transfer",
                                "This will unlink the transfer pair. The paired transaction will be deleted (unless reconciled). Continue?",
                                "Unlink");

                            if (!unlinkConfirmed)
                            {
                                editor.ResetSaveGuard();
                                return;
                            }
                        }

                        // Expenses are stored negative: an expense of 25 is sent as -25. A missing
                        // date is sent as null here, unlike the create path, which falls back to
                        // today.
                        dto = new UpdateTransactionRequest
                        {
                            AccountId = editor.SelectedAccount?.Id,
                            Date = editor.Date.HasValue ? DateOnly.FromDateTime(editor.Date.Value) : null,
                            Amount = editor.IsExpense ? -editor.Amount : editor.Amount,
                            Payee = editor.Payee,
                            CategoryId = editor.IsTransfer || editor.IsSplit ? null : editor.SelectedCategoryId,
                            Memo = editor.Memo,
                            CheckNumber = editor.CheckNumber,
                            Reference = editor.Reference,
                            BusinessType = editor.IsBusiness ? BusinessType.Business : BusinessType.Personal,
                            TransferAccountId = editor.IsTransfer ? editor.TransferTargetAccountId : null,
                            TransferMatchTransactionId = updateMatchTransactionId,
                            Status = editor.Status,
                            TagNames = editor.Tags.Count > 0 ? editor.Tags.ToList() : null
                        };

                        LogInfo("[EditorSave] PATH=AllFields — sending Status={Status}, Amount={Amount}, Date={Date}, Account={Account}, AllowReconciledMod={AllowReconciledMod}",
                            editor.Status, dto.Amount, dto.Date, editor.SelectedAccount?.Name, allowReconciledModification);
                    }

                    LogInfo("[EditorSave] Sending UpdateTransactionCommand: TransactionId={TransactionId}, AllowReconciledMod={AllowReconciledMod}",
                        editor.TransactionId, allowReconciledModification);

                    // The non-null assertion holds because this branch was only entered when
                    // TransactionId had a value.
                    await _mediator.Send(new UpdateTransactionCommand(editor.TransactionId!.Value, dto, allowReconciledModification), default);

                    // Splits are replaced in a second command after the main update, and only when
                    // there are at least two lines. A split category that cannot be resolved is
                    // sent as Guid.Empty.
                    if (editor.IsSplit && editor.SplitEditor.Splits.Count >= 2)
                    {
                        var splits = editor.SplitEditor.Splits.Select(s => new SplitItem
                        {
                            CategoryId = ResolveSplitCategoryId(editor, s.Category) ?? Guid.Empty,
                            Amount = s.Amount,
                            Memo = s.Memo,
                            IsBusiness = s.IsBusiness
                        }).ToList();

                        await _mediator.Send(new UpdateTransactionSplitsCommand
                        {
                            TransactionId = editor.TransactionId!.Value,
                            Splits = splits
                        });
                    }
                }
                else
                {
                    // A new transaction without an account is sent with Guid.Empty and one without
                    // a date with today's date. Splits travel inside the single create command,
                    // and unresolved split categories stay null here.
                    var costDto = new CreateTransactionRequest
                    {
                        AccountId = editor.SelectedAccount?.Id ?? Guid.Empty,
                        Date = editor.Date.HasValue ? DateOnly.FromDateTime(editor.Date.Value) : DateOnly.FromDateTime(DateTime.Today),
                        Amount = editor.IsExpense ? -editor.Amount : editor.Amount,
                        Payee = editor.Payee,
                        CategoryId = editor.IsTransfer || editor.IsSplit ? null : editor.SelectedCategoryId,
                        Memo = editor.Memo,
                        CheckNumber = editor.CheckNumber,
                        Reference = editor.Reference,
                        BusinessType = editor.IsBusiness ? BusinessType.Business : BusinessType.Personal,
                        Status = editor.Status,
                        TransferAccountId = editor.IsTransfer ? editor.TransferTargetAccountId : null,
                        TagNames = editor.Tags.Count > 0 ? editor.Tags.ToList() : null,
                        Splits = editor.IsSplit && editor.SplitEditor.Splits.Count >= 2
                            ? editor.SplitEditor.Splits.Select(s => new CreateSplitRequest
                            {
                                CategoryId = ResolveSplitCategoryId(editor, s.Category),
                                Amount = s.Amount,
                                Memo = s.Memo,
                                BusinessType = s.IsBusiness ? BusinessType.Business : BusinessType.Personal
                            }).ToList()
                            : null
                    };
                    await _mediator.Send(new CreateTransactionCommand(costDto));
                }
                
                // Caches are invalidated only after the save command returned without throwing,
                // with a reason that tells creates from updates.
                _cacheInvalidationService?.InvalidateAll(editor.IsEditing ? "TransactionUpdated" : "TransactionCreated");

                if (!string.IsNullOrWhiteSpace(editor.Payee))
                {
                    try
                    {
                        // The payee master is created with a Personal business type whatever the
                        // editor's business flag, and the result of that command identifies the
                        // payee whose usage is incremented.
                        var _payeeCreateResult = await _mediator.Send(new CreatePayeeMasterCommand(editor.Payee, null, BusinessType.Personal));
                        await _mediator.Send(new IncrementPayeeUsageCommand(_payeeCreateResult));
                    }
                    catch (Exception payeeEx)
                    {
                        // The transaction is already saved, so a payee failure is only logged.
                        LogWarning("[EditorSave] Payee bookkeeping failed: {Type}: {Message}", payeeEx.GetType().Name, payeeEx.Message);
                    }
                }

                // The editor is closed before the optional payee-learning dialog is awaited.
                IsEditorOpen = false;

                if (wasReconciledBeforeUpdate)
                    await ShowPayeeLearningDialogAsync(editor);

                // A row can be patched in place only for an edit with no structural change and no
                // split or transfer involvement, current or original. A status-only change still
                // qualifies.
                bool canInPlaceUpdate = editor.IsEditing
                    && editor.TransactionId.HasValue
                    && !editor.HasStructuralChanges
                    && !editor.IsSplit
                    && !editor.IsTransfer
                    && !editor.OriginalTransferAccountId.HasValue;

                if (canInPlaceUpdate)
                {
                    // The cached row is patched directly, so no reload is queued.
                    _needsReload = false;

                    var row = _dataCache.FindById(editor.TransactionId!.Value);
                    // If the row is missing from the cache, nothing is patched, yet the editor
                    // still closes and success is reported without a reload.
                    if (row != null)
                    {
                        row.Payee = editor.Payee ?? string.Empty;
                        row.Category = FormatCategoryPath(editor.Category);
                        row.CategoryId = editor.SelectedCategoryId;
                        row.Memo = editor.Memo;
                        row.CheckNumber = editor.CheckNumber;
                        row.Reference = editor.Reference;
                        row.IsBusiness = editor.IsBusiness;
                        row.CategoryUsageType = editor.IsBusiness ? "Business" : "Personal";
                        row.Status = editor.Status;
                        row.TagNames = editor.Tags.ToList();
                        row.AttachmentCount = editor.AttachmentPanel?.AttachmentCount ?? 0;

                        // Balances are recomputed after the row, including its status, has been
                        // updated.
                        RecalculateRunningBalances();
                        RefreshAssistantCountAsync();
                    }

                    EditorViewModel = null;
                    ShowSuccess("Transaction saved successfully");
                    LogInfo("[EditorSave] SUCCESS — In-place update (scroll preserved)");
                    return;
                }

                // A new transaction saved to an account other than the current filter switches the
                // filter to that account before the reload. The editor parameter stays usable
                // after EditorViewModel is cleared.
                var savedAccountId = editor.SelectedAccount?.Id;

                EditorViewModel = null;

                if (!editor.IsEditing && savedAccountId is not null
                    && _filterAccountId != savedAccountId)
                {
                    // If no filter entry has that id, FirstOrDefault passes null to
                    // FilterByAccountAsync.
                    await FilterByAccountAsync(AccountFilters.FirstOrDefault(a => a.Id == savedAccountId));
                }

                // The data cache is emptied first so the forced reload refetches instead of
                // reusing stale rows.
                _dataCache.Invalidate();

                await LoadTransactionsAsync(forceReload: true);

                ShowSuccess("Transaction saved successfully");
                LogInfo("[EditorSave] SUCCESS — Full reload (structural/create change)");
            }
            catch (ConflictException cex)
            {
                // A conflict is shown as a reconciled-transaction warning. If the failure came
                // after EditorViewModel was cleared, no save guard is reset.
                LogWarning("[EditorSave] CONFLICT — ConflictException: {Message}", cex.Message);
                if (EditorViewModel != null)
                    EditorViewModel.ResetSaveGuard();
                ShowWarning(cex.Message, "Cannot Modify Reconciled Transaction");
            }
            catch (Exception ex)
            {
                LogWarning("[EditorSave] ERROR — Exception: {Type}: {Message}", ex.GetType().Name, ex.Message);
                if (EditorViewModel != null)
                    EditorViewModel.ResetSaveGuard();
                // Any other failure is logged and then passed to the shared error handler.
                HandleOperationError(ex, "save transaction", true);
            }
        }
    }
}
