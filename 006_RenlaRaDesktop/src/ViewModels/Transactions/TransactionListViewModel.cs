using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Performance;
using RenlaRa.Desktop.ViewModels.Amazon;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Payees;
using RenlaRa.Desktop.Views.Transactions;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// ViewModel for the transaction list view with filtering, sorting, and pagination.
/// </summary>
public partial class TransactionListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    // AI & Categorization Services
    private RenlaRa.Application.Banking.Services.ITransactionProcessorService? _transactionProcessor;
    private RenlaRa.Application.Banking.Coordinators.ICategorizationBatchCoordinator? _batchCoordinator;
    private RenlaRa.Application.Amazon.Coordinators.IAmazonMatchingCoordinator? _amazonCoordinator;
    private RenlaRa.Application.Transactions.Coordinators.ISplitTransactionCoordinator? _splitCoordinator;
    private IAICategorizationService? _aiCategorizationService;
    private IAmazonOrderMatchingService? _amazonMatchingService;
    private ILoggerFactory? _loggerFactory;
    private IChatAISettingsProvider? _aiSettingsProvider;
    private int _assistantCount;
    private int _uncategorizedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanOpenAssistant))]
    private bool _isOpeningAssistant;

    [ObservableProperty]
    private bool _includeSplits;

    [ObservableProperty]
    [NotifyPropertyChangedFor("AICategorizeButtonText")]
    private bool _isAICategorizing;

    [ObservableProperty]
    private bool _isBatchEditOpen;

    [ObservableProperty]
    private BatchEditDialogViewModel? _batchEditDialogViewModel;

    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly IViewModeService _viewModeService;
    private readonly IPerformanceMetrics _perfMetrics;
    private readonly IUserPreferencesService _userPreferencesService;
    private readonly IAttachmentStorageService _attachmentStorageService;
    private readonly IAttachmentPreviewService _attachmentPreviewService;
    private readonly RenlaRa.Application.Transactions.Coordinators.IBulkTransactionCoordinator _bulkCoordinator;
    private readonly ICacheInvalidationService _cacheInvalidationService;
    private readonly IDesktopSettingsService _desktopSettingsService;
    private readonly IAIStatusManager? _aiStatusManager;
    private readonly RenlaRa.Desktop.Services.Export.ITransactionExportService? _exportService;
    private bool _needsReload;
    private decimal _serverTotalAmount;
    private Guid? _filterAccountId;
    private decimal _filterAccountOpeningBalance;
    private decimal _balanceBeforeFilterStart;
    private string? _filterAccountType;

    // Search debounce timer
    private System.Timers.Timer? _searchDebounceTimer;

    // Prevent selection save operations during active data loading to avoid race conditions
    private bool _isLoadingData;

    // Prevent grid events from saving preferences while we're restoring them
    private bool _isLoadingPreferences;

    /// <summary>
    /// Filter panel ViewModel.
    /// </summary>
    [ObservableProperty]
    private TransactionFilterViewModel _filterViewModel;

    /// <summary>
    /// Quick add transaction ViewModel.
    /// </summary>
    [ObservableProperty]
    private QuickAddViewModel _quickAddViewModel;

    /// <summary>
    /// Transaction editor ViewModel.
    /// </summary>
    [ObservableProperty]
    private TransactionEditorViewModel? _editorViewModel;

    /// <summary>
    /// Payee learning dialog ViewModel.
    /// </summary>
    [ObservableProperty]
    private PayeeLearningDialogViewModel? _payeeLearningDialog;

    /// <summary>
    /// Whether to show the quick add row.
    /// </summary>
    [ObservableProperty]
    private bool _showQuickAdd;

    /// <summary>
    /// Whether the editor panel is open.
    /// </summary>
    [ObservableProperty]
    private bool _isEditorOpen;

    /// <summary>
    /// Currently selected transaction for editing.
    /// </summary>
    [ObservableProperty]
    private TransactionRowViewModel? _selectedTransaction;

    [ObservableProperty]
    [NotifyPropertyChangedFor("IsDefaultSort")]
    [NotifyPropertyChangedFor("IsDateSort")]
    [NotifyPropertyChangedFor("ShowBalanceColumn")]
    private bool _sortAscending;

    [ObservableProperty]
    private bool _allowSorting;

    [ObservableProperty]
    private bool _showMemoColumn;

    [ObservableProperty]
    private bool _showTagsColumn;

    [ObservableProperty]
    private TagsEditorViewModel? _tagsEditorViewModel;

    [ObservableProperty]
    private bool _isTagsDialogOpen;

    private TransactionRowViewModel? _transactionForTagsEdit;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAssistantSupport))]
    [NotifyPropertyChangedFor(nameof(CanOpenAssistant))]
    private bool _isAIAvailable;

    [ObservableProperty]
    private bool _showSplits;

    [ObservableProperty]
    private bool _showSplitsOnly;

    /// <summary>
    /// Count of currently visible split transactions.
    /// </summary>
    [ObservableProperty]
    private int _splitCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor("TotalPages")]
    [NotifyPropertyChangedFor("CanGoNextPage")]
    [NotifyPropertyChangedFor("CanGoPreviousPage")]
    [NotifyPropertyChangedFor("PageInfo")]
    [NotifyPropertyChangedFor("ShowPagingControls")]
    private int _totalCount;

    [ObservableProperty]
    private int _visibleCount;

    [ObservableProperty]
    private decimal _totalAmount;

    [ObservableProperty]
    private decimal _filteredTotal;

    [ObservableProperty]
    private bool _hasActiveClientFilter;

    [ObservableProperty]
    private bool _allChecked;

    private CancellationTokenSource? _filterCts;
    private CancellationTokenSource? _loadCts;
    private DateRangePreset _lastDateRange;
    private DateTime? _lastCustomStartDate;
    private DateTime? _lastCustomEndDate;
    private TransactionStatus? _lastStatus;
    private TransactionTypeFilter _lastTransactionType;
    private decimal? _lastMinAmount;
    private decimal? _lastMaxAmount;
    private bool _lastUncategorizedOnly;
    private bool _lastHasAISuggestionOnly;
    private string? _lastCategoryMethod;
    private bool _lastHasAttachmentsOnly;
    private IChatAIService? _chatAIService;

    public int UncategorizedCount
    {
        get => _uncategorizedCount;
        private set => SetProperty(ref _uncategorizedCount, value);
    }

    public int AssistantCount
    {
        get => _assistantCount;
        private set
        {
            // Both setters below run only when the value actually changes, so CanOpenAssistant is
            // re-raised only on a real change in the count.
            if (SetProperty(ref _assistantCount, value))
                OnPropertyChanged(nameof(CanOpenAssistant));
        }
    }

    private Task RefreshAssistantCountAsync()
    {
        // ComputeCounts returns two counts in one pass over the cached rows, using the account
        // filter and the NeedsAssistant rule. The attachment and split counts come from a separate
        // loop over the master list.
        var (uncategorized, assistant) = _dataCache.ComputeCounts(
            _filterAccountId,
            t => NeedsAssistant(t));

        int attachments = 0;
        int splits = 0;
        foreach (var row in _dataCache.MasterList)
        {
            // When an account filter is set, rows from other accounts are skipped so that all
            // counts describe the same scope. With no filter, every cached row is counted.
            if (_filterAccountId.HasValue && row.AccountId != _filterAccountId.Value)
                continue;
            if (row.HasAttachments)
                attachments++;
            if (row.IsSplit)
                splits++;
        }

        // Only cached rows are counted here, so the numbers can differ from the database-wide set
        // that OpenAssistantAsync queries.
        AssistantCount = assistant;
        UncategorizedCount = uncategorized;
        SplitCount = splits;
        FilterViewModel.UncategorizedFilterCount = uncategorized;
        FilterViewModel.AttachmentsFilterCount = attachments;
        // The work is synchronous. A completed task is returned only so callers can await it like
        // the other refresh steps.
        return Task.CompletedTask;
    }

    /// <summary>
    /// A transaction needs the assistant when it still needs category assignment.
    /// Transfers never need it. Splits are categorized per-line; if any child line
    /// is uncategorized the parent needs the assistant.
    /// </summary>
    private bool NeedsAssistant(TransactionRowViewModel t)
    {
        // Transfers are checked first, so a transfer that is also a split or is uncategorized
        // never counts toward the assistant.
        if (t.IsTransfer)
            return false; // Transfers never go through the AI assistant — they're paired via bank linking.

        if (t.IsSplit)
        {
            // Amazon split parents are handled by Amazon order matching, not the categorizer.
            var splitPayeeName = t.PayeeOriginalName ?? t.Payee ?? "";
            // An Amazon split parent is excluded even when some of its lines have no category.
            if (AmazonPayeePattern.IsMatch(splitPayeeName))
                return false;

            var splitDtos = t.SplitDtos;
            // When split lines are not loaded (null), the parent counts as resolved. With an empty
            // list, Any returns false, so the parent also counts as resolved.
            if (splitDtos == null)
                // Parent has no line data loaded — treat it as resolved rather than
                // flagging every split parent as uncategorized forever.
                return false;

            // Any child line still missing a category → parent needs the assistant.
            return splitDtos.Any(s => !s.CategoryId.HasValue);
        }

        // A non-split row with no category always needs the assistant, whatever its payee.
        if (!t.CategoryId.HasValue)
            return true;

        // A categorized Amazon transaction that is not split still needs Amazon line items fetched.
        var payeeName = t.PayeeOriginalName ?? t.Payee ?? "";
        // The original bank payee name is tried first and the display payee second. An empty
        // string is used when both are null so the pattern match never gets null.
        return AmazonPayeePattern.IsMatch(payeeName);
    }

    /// <summary>
    /// Whether the assistant is supported (transaction processor and AI available).
    /// </summary>
    public bool HasAssistantSupport
    {
        get
        {
            // This shares the same two conditions as CanOpenAssistant, minus the opening flag, so
            // the two agree except while the assistant is opening.
            return _transactionProcessor is not null && IsAIAvailable;
        }
    }

    /// <summary>
    /// Whether the assistant button should be enabled (not in middle of opening).
    /// </summary>
    public bool CanOpenAssistant => !IsOpeningAssistant && _transactionProcessor is not null && IsAIAvailable;

    /// <summary>
    /// Extracts the current date range from the filter VM.
    /// </summary>
    private DateRange? GetCurrentDateRange()
    {
        var (start, end) = FilterViewModel.GetDateRange();
        // A half-open range (only a start or only an end) is treated as no range at all, so the
        // search covers all dates rather than an open-ended span.
        if (!start.HasValue || !end.HasValue) return null;
        return DateRange.Custom(
            DateOnly.FromDateTime(start.Value),
            DateOnly.FromDateTime(end.Value));
    }

    /// <summary>
    /// Opens the categorization assistant which handles uncategorized transactions.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenAssistant))]
    private async Task OpenAssistantAsync()
    {
        // This second guard handles an invocation that arrives before the command's CanExecute has
        // been re-evaluated.
        if (IsOpeningAssistant) return;

        // Setting this raises CanOpenAssistant, which disables the button for the whole flow. The
        // finally block always resets it, even on early return or exception.
        IsOpeningAssistant = true;
        try
        {
            // Allow UI to process input states (e.g. mouse release) before blocking with DB/AI calls,
            // otherwise the click can get stuck.
            await Task.Yield();
            // The 100 ms delay happens on every open, so it adds directly to the time it takes the
            // assistant to appear.
            await Task.Delay(100);

            // Get current date range from filters
            var dateRange = GetCurrentDateRange();

            // Fetch all uncategorized transactions matching the filters
            var queryResult = await _mediator.Send(new SearchTransactionsQuery(
                _filterAccountId,
                dateRange,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                true,
                null,
                false,
                false,
                false,
                false,
                null,
                null,
                false,
                true,
                1,
                int.MaxValue));

            // Query the earliest Amazon order date. Categorized Amazon transactions older than
            // the order history cannot be matched, so they are skipped.
            DateOnly? earliestAmazonDate = null;
            // If the earliest-order lookup fails, the date stays null and the Amazon age filter
            // below is skipped, so older categorized Amazon rows are kept rather than aborting the
            // open.
            try
            {
                earliestAmazonDate = await _mediator.Send(new RenlaRa.Application.Amazon.Queries.GetEarliestAmazonOrderDateQuery());
            }
            catch { }

            // Map uncategorized transactions using ALL DB matches (not just cached page 1)
            var uncategorized = await Task.Run(() =>
                queryResult.Items
                    .Select(t => MapToPendingTransactionDto(t, null))
                    .Where(mapped =>
                    {
                        if (!RenlaRa.Desktop.Services.Banking.CategorizationProgressCalculator.NeedsCategorization(mapped))
                            return false;

                        // All three conditions must hold before a row is dropped: it is Amazon, it
                        // already has a category, and it predates the earliest known order. An
                        // uncategorized Amazon row is always kept.
                        if (mapped.IsAmazonTransaction &&
                            mapped.AssignedCategoryId.HasValue &&
                            earliestAmazonDate.HasValue &&
                            DateOnly.FromDateTime(mapped.Date) < earliestAmazonDate.Value)
                        {
                            return false;
                        }

                        return true;
                    })
                    .ToList());

            // The early return still goes through finally, so the opening flag is cleared. In this
            // case the list is not reloaded.
            if (uncategorized.Count == 0)
            {
                NotificationService?.ShowInfo("No uncategorized transactions to process.");
                return;
            }

            Logger?.LogInformation(
                "[TransactionList] Assistant opening with {Count} uncategorized transactions (Account={Account}, DateRange={DateRange})",
                uncategorized.Count,
                _filterAccountId?.ToString() ?? "All",
                dateRange?.ToString() ?? "AllTime");

            // Create and open the categorization assistant
            var loggerFactory = _loggerFactory ?? Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance;
            // Each required coordinator throws if missing. The catch below turns that into an
            // error notification instead of a crash. The AI and matching services are passed as
            // they are, possibly null.
            var assistantVm = new Banking.CategorizationAssistantViewModel(
                _mediator,
                _transactionProcessor ?? throw new InvalidOperationException("Transaction processor not available"),
                _batchCoordinator ?? throw new InvalidOperationException("Batch coordinator not available"),
                _amazonCoordinator ?? throw new InvalidOperationException("Amazon coordinator not available"),
                _splitCoordinator ?? throw new InvalidOperationException("Split coordinator not available"),
                loggerFactory.CreateLogger<RenlaRa.Desktop.ViewModels.Banking.CategorizationAssistantViewModel>(),
                _aiCategorizationService,
                _amazonMatchingService,
                null,
                _aiSettingsProvider,
                null);
            // The account name is only shown when a filter is active. Otherwise it is null, and
            // IncludeAllAccounts below makes the assistant start in all-accounts mode.
            assistantVm.CurrentAccountName = HasAccountFilter ? CurrentAccountFilter : null;
            // Provide the category path formatter
            assistantVm.CategoryPathFormatter = FormatCategoryPath;

            // Provide a scanner factory so the assistant can scan ALL accounts when the
            // Account filter button is toggled. The factory queries all uncategorized
            // transactions across accounts (within the same date range), grouped by account.
            var assistantDateRange = dateRange;
            // The date range is captured in a local so the factory keeps the range from the moment
            // of opening, even if the filters change while the dialog is up.
            assistantVm.GetAllAccountsTransactionsAsync = () => GetAllAccountsUncategorizedAsync(assistantDateRange);

            // When no account filter is applied, default to All accounts instead of hiding the controls.
            if (_filterAccountId == null)
                assistantVm.IncludeAllAccounts = true;

            // The assistant is initialized before the dialog is built, so the dialog opens already
            // populated.
            await assistantVm.InitializeAsync(uncategorized);

            var assistantDialog = new Views.Banking.CategorizationAssistantDialog
            {
                DataContext = assistantVm
            };

            var desktop = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var parentWindow = desktop?.MainWindow;
            // ShowDialog waits until the dialog closes, so the cache invalidation and reload below
            // run only after the user finishes. Show does not wait, so without a main window those
            // steps run right away.
            if (parentWindow != null)
            {
                await assistantDialog.ShowDialog(parentWindow);
            }
            else
            {
                assistantDialog.Show();
            }

            // Clear the shared data cache so a refresh won't surface stale data.
            _dataCache.Invalidate();
            // Invalidate ALL categorisation-sensitive caches across the app so other pages
            // reflect the new categories when the user returns to them.
            _cacheInvalidationService?.InvalidateAll("CategorizationAssistantCompleted");

            // Reload the transaction list to reflect changes made in the assistant
            await LoadTransactionsAsync(forceReload: true);
        }
        catch (Exception ex)
        {
            // Failures from any step, including the reload after the dialog, are logged and shown
            // to the user rather than propagated out of the command.
            Logger?.LogError(ex, "Error opening categorization assistant");
            NotificationService?.ShowError($"Failed to open assistant: {ex.Message}");
        }
        finally
        {
            IsOpeningAssistant = false;
        }
    }
}
