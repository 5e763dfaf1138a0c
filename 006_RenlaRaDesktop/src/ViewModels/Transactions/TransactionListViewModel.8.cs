/*
 * Holds the transaction list's transfer-health command and a block of observable state for
 * dialogs, columns, sorting and amount display. The health check queries for orphaned transfers
 * and lets the user pick which to repair in a dialog. It then sends the repair, invalidates the
 * transaction cache and reloads the list. Several change hooks persist per-user display
 * preferences, but only when _isInitializing is false and a current user id exists, so restoring
 * saved settings does not write them back. Toggling recent-first also clears search caches in the
 * background and reloads from the first page.
 */
using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Interfaces;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using RenlaRa.Application.Payees.Commands.CreatePayee;
using RenlaRa.Application.Payees.Commands.LearnFromTransactions;
using RenlaRa.Application.Payees.Commands.MergePayees;
using RenlaRa.Application.Payees.Queries.GetPayees;
using RenlaRa.Application.Transactions.Commands.ApproveReviewQueueItem;
using RenlaRa.Application.Transactions.Commands.DeleteTransactions;
using RenlaRa.Application.Transactions.Commands.RepairOrphanedTransfers;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.Commands.QueueUpdateTransaction;
using RenlaRa.Application.Transactions.Queries.GetTransactions;
using RenlaRa.Application.Transactions.Queries.GetReviewQueue;
using RenlaRa.Application.Transactions.Queries.FindOrphanedTransfers;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.Models.ErrorReporting;
using RenlaRa.Desktop.Services.ErrorReporting;
using RenlaRa.Application.Settings.Queries.GetAmountDisplayPreference;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Settings;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Payees;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Application.Ai;
using RenlaRa.Application.Ai.UseCases;
using RenlaRa.Application.Search;
using RenlaRa.Application.Search.Commands.InvalidateSearch;
using RenlaRa.Domain.Banking;
using RenlaRa.Desktop.Views.Dialogs;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// ViewModel for the transaction list with filtering, sorting, and inline editing
/// </summary>
public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    /// <summary>
    /// Exposed to the view as a generated command. Any exception from the query, the dialog, the
    /// repair or the reload is routed to HandleOperationError with the label "check transfer
    /// health".
    /// </summary>
    [RelayCommand]
    private async Task CheckTransferHealthAsync()
    {
        try
        {
            var orphaned = await _mediator.Send(new FindOrphanedTransfersQuery());

            // An empty result ends the check with an info message, so no dialog opens and nothing
            // is invalidated or reloaded.
            if (orphaned.Count == 0)
            {
                ShowInfo("All transfers are healthy. No orphaned references found.");
                return;
            }

            // The dialog needs an owner window. Outside a classic desktop lifetime, or when no
            // main window exists, the check ends quietly without showing the orphans it found.
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var owner = lifetime?.MainWindow;
            if (owner is null) return;

            var selectedIds = await OrphanedTransfersDialog.ShowAsync(owner, orphaned);
            // A null result or an empty selection ends the check here, so no repair command is
            // sent.
            if (selectedIds is null || selectedIds.Count == 0)
                return;

            // The value returned by the repair command is the count reported in the success
            // message.
            var repaired = await _mediator.Send(new RepairOrphanedTransfersCommand(selectedIds));

            // Invalidate caches
            _cacheInvalidationService?.InvalidateTransactions("TransferRepair");

            // The reload comes after the cache invalidation and before the success message is
            // shown.
            await LoadTransactionsAsync(silent: false, isRefresh: false);
            ShowSuccess($"Repaired {repaired} orphaned transfer reference(s).");
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "check transfer health");
        }
    }

    /// <summary>
    /// Changing this busy flag also raises change for CanOpenAssistant, so that derived value is
    /// re-read by bindings.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanOpenAssistant))]
    private bool _isOpeningAssistant;

    [ObservableProperty]
    private bool _includeSplits;

    [ObservableProperty]
    private string _newBulkTagText = "";

    /// <summary>
    /// AICategorizeButtonText is re-notified so the button label follows this flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AICategorizeButtonText))]
    private bool _isAICategorizing;

    [ObservableProperty]
    private bool _isBatchEditOpen;

    [ObservableProperty]
    private BatchEditDialogViewModel? _batchEditDialogViewModel;

    [ObservableProperty]
    private TransactionFilterViewModel _filterViewModel = null!;

    [ObservableProperty]
    private QuickAddViewModel _quickAddViewModel = null!;

    [ObservableProperty]
    private TransactionEditorViewModel? _editorViewModel;

    /// <summary>Set to non-null to show the PayeeLearningDialog after an AI review.</summary>
    [ObservableProperty]
    private PayeeLearningDialogViewModel? _payeeLearningDialog;

    [ObservableProperty]
    private bool _showQuickAdd = true;

    /// <summary>
    /// Changing the mode re-notifies ShowAmountColumn and ShowDebitCreditColumns, the
    /// column-visibility values derived from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAmountColumn))]
    [NotifyPropertyChangedFor(nameof(ShowDebitCreditColumns))]
    private AmountDisplayMode _amountDisplayMode = AmountDisplayMode.Amount;

    partial void OnShowQuickAddChanged(bool value)
    {
    }

    partial void OnAmountDisplayModeChanged(AmountDisplayMode value)
    {
        OnPropertyChanged(nameof(ShowAmountColumn));
        OnPropertyChanged(nameof(ShowDebitCreditColumns));

        // The mode is never persisted while initializing, so loading a saved
        // preference does not write it straight back.
        if (!_isInitializing)
        {
            // The save is fire-and-forget: the task is discarded and the handler does not wait for
            // it or observe its errors.
            _ = _mediator.Send(new SaveAmountDisplayModeCommand(value));
        }
    }

    [ObservableProperty]
    private string _debitColumnHeader = "";

    [ObservableProperty]
    private string _creditColumnHeader = "";

    [ObservableProperty]
    private bool _isEditorOpen;

    [ObservableProperty]
    private ObservableCollection<TransactionRowViewModel> _transactions = null!;

    [ObservableProperty]
    private TransactionRowViewModel? _selectedTransaction;

    /// <summary>
    /// Each change re-notifies HasAccountFilter, ShowBalanceColumn and ShowAccountColumn, which are
    /// derived from the account filter.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccountFilter))]
    [NotifyPropertyChangedFor(nameof(ShowBalanceColumn))]
    [NotifyPropertyChangedFor(nameof(ShowAccountColumn))]
    private string _currentAccountFilter = null!;

    /// <summary>
    /// ShowBalanceColumn is notified from both sort fields as well as the account filter, so the
    /// balance column is re-evaluated whenever the sort column or direction changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDefaultSort))]
    [NotifyPropertyChangedFor(nameof(IsDateSort))]
    [NotifyPropertyChangedFor(nameof(ShowBalanceColumn))]
    private string _sortColumn = null!;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDefaultSort))]
    [NotifyPropertyChangedFor(nameof(IsDateSort))]
    [NotifyPropertyChangedFor(nameof(ShowBalanceColumn))]
    private bool _sortAscending;

    [ObservableProperty]
    private bool _allowSorting;

    /// <summary>
    /// Persisted per user through the settings repository without awaiting. With no signed-in user,
    /// the change stays in memory only.
    /// </summary>
    partial void OnAllowSortingChanged(bool value)
    {
        // Only save if initialization is complete
        if (!_isInitializing && _authService.CurrentUser?.Id is { } userId)
        {
            _ = _appSettingsRepository.SetAllowSortingAsync(userId, value);
        }
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDefaultSort))]
    private bool _recentFirst;

    partial void OnRecentFirstChanged(bool value)
    {
        // Search cache invalidation runs on a thread-pool task and any exception is swallowed, so
        // a failure there does not stop the reload below.
        _ = Task.Run(async () =>
        {
            try
            {
                await _mediator.Send(new InvalidateSearchCommand());
            }
            catch
            {
                // Best effort cache invalidate
            }
        });

        // The preference is saved only after initialization and for a signed-in user. The reload
        // below happens in every case, including during initialization.
        if (!_isInitializing && _authService.CurrentUser?.Id is { } userId)
        {
            _ = _appSettingsRepository.SetRecentTransactionsFirstAsync(userId, value);
        }

        // Reload transactions with new sort order
        CurrentPage = 0;
        // Paging is reset to 0 first so the new order starts at the first page; the load is
        // started without being awaited.
        _ = LoadTransactionsAsync();
    }

    [ObservableProperty]
    private bool _showMemoColumn;

    /// <summary>
    /// Uses the same rule as AllowSorting: saved per user only after initialization, with the task
    /// not awaited.
    /// </summary>
    partial void OnShowMemoColumnChanged(bool value)
    {
        // Only save if initialization is complete
        if (!_isInitializing && _authService.CurrentUser?.Id is { } userId)
        {
            _ = _appSettingsRepository.SetShowMemoColumnAsync(userId, value);
        }
    }

    [ObservableProperty]
    private bool _showTagsColumn;

    /// <summary>
    /// Uses the same persistence rule as the memo column, through SetShowTagsColumnAsync.
    /// </summary>
    partial void OnShowTagsColumnChanged(bool value)
    {
        // Only save if initialization is complete
        if (!_isInitializing && _authService.CurrentUser?.Id is { } userId)
        {
            _ = _appSettingsRepository.SetShowTagsColumnAsync(userId, value);
        }
    }

    [ObservableProperty]
    private TagsEditorViewModel? _tagsEditorViewModel;

    [ObservableProperty]
    private bool _isTagsDialogOpen;
}
