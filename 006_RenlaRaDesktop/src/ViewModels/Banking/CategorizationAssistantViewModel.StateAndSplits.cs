using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using Avalonia.Threading;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Amazon.Coordinators;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Banking.Coordinators;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries;
using RenlaRa.Application.Transactions.Coordinators;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Banking;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for the AI-assisted categorization assistant.
/// </summary>
public partial class CategorizationAssistantViewModel : ViewModelBase
{
    #region Apply Errors

    public ObservableCollection<string> ApplyErrors { get; } = new();

    #endregion

    #region Activity Log

    /// <summary>
    /// Activity log entries for the Log tab (most recent first).
    /// </summary>
    public ObservableCollection<ActivityLogEntry> ActivityLog { get; } = new();

    #endregion

    #region Constructor

    public CategorizationAssistantViewModel(
        IMediator mediator,
        ITransactionProcessorService processorService,
        ICategorizationBatchCoordinator batchCoordinator,
        IAmazonMatchingCoordinator amazonCoordinator,
        ISplitTransactionCoordinator splitCoordinator,
        ILogger<CategorizationAssistantViewModel> logger,
        IAICategorizationService? aiService = null,
        IAmazonOrderMatchingService? amazonMatchingService = null,
        ICategorizationCache? categorizationCache = null,
        IChatAISettingsProvider? aiSettingsProvider = null,
        ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _processorService = processorService;
        _batchCoordinator = batchCoordinator;
        _amazonCoordinator = amazonCoordinator;
        _splitCoordinator = splitCoordinator;
        _aiService = aiService;
        _amazonMatchingService = amazonMatchingService;
        _categorizationCache = categorizationCache;
        _aiSettingsProvider = aiSettingsProvider;
        _cacheInvalidationService = cacheInvalidationService;
        _logger = logger;
    }

    #endregion

    #region Initialization

    public async Task InitializeAsync(IEnumerable<PendingTransactionDto> transactions)
    {
        // The full list is kept unfiltered, while only transactions that still need categorizing
        // are queued and counted.
        _allPendingTransactions = transactions.ToList();
        _pendingTransactions.Clear();
        _pendingTransactions.AddRange(_allPendingTransactions.Where(NeedsCategorization));
        ApplyErrors.Clear();
        HasApplyErrors = false;

        TotalTransactions = _pendingTransactions.Count;
        // With zero uncategorized transactions, Start stays disabled.
        CanStart = TotalTransactions > 0;
        CurrentPhase = AssistantPhase.Intro;

        // Warm the categorization cache
        if (_categorizationCache != null)
        {
            _logger.LogDebug("Warming categorization cache...");
            // The cache is warmed before categories and provider info are loaded. It is skipped
            // when no cache was injected.
            await _categorizationCache.WarmCacheAsync();
        }

        // Load category lookup items
        await LoadCategoryItemsAsync();

        // Load AI provider info
        await LoadAIProviderInfoAsync();

        _logger.LogInformation("Categorization assistant initialized with {Count} uncategorized transactions", TotalTransactions);
    }

    private static bool NeedsCategorization(PendingTransactionDto t) =>
        CategorizationProgressCalculator.NeedsCategorization(t);

    /// <summary>
    /// Loads AI provider information to display what's being used.
    /// </summary>
    private async Task LoadAIProviderInfoAsync()
    {
        // With no AI service injected, the label shows a fixed message and no status call is made.
        if (_aiService == null)
        {
            ActiveAIProviders = "No AI configured";
            return;
        }

        try
        {
            var status = await _aiService.GetStatusAsync();
            // With no settings provider, cloud providers come first.
            var preferCloudFirst = _aiSettingsProvider?.PreferCloudOverLocalLLM ?? true;
            ActiveAIProviders = AIPipelineDisplayFormatter.FormatEffectivePipeline(
                status.Providers, preferCloudFirst);

            _logger.LogInformation("Active AI providers: {Providers}", ActiveAIProviders);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get AI provider status");
            ActiveAIProviders = "Unknown";
        }
    }

    #endregion

    #region Observable Properties

    [ObservableProperty]
    private string _currentPayee = string.Empty;

    [ObservableProperty]
    private string _currentStep = string.Empty;

    [ObservableProperty]
    private ObservableCollection<SimilarPayeeOption> _similarOptions = new();

    /// <summary>
    /// Name of current AI provider for display.
    /// </summary>
    [ObservableProperty]
    private string _aiProviderName = string.Empty;

    /// <summary>
    /// List of active AI providers in the pipeline (e.g., "Ollama (Local) → Cerebras").
    /// </summary>
    [ObservableProperty]
    private string _activeAIProviders = string.Empty;

    /// <summary>
    /// If true, pause and ask user when similar matches are already categorized.
    /// </summary>
    [ObservableProperty]
    private bool _pauseOnSimilarMatches = true;

    /// <summary>
    /// Category filter for AI suggestions ("All", "Expense", "Income", "Both").
    /// </summary>
    [ObservableProperty]
    private string _categoryUsageFilter = "All";

    private readonly List<PendingTransactionDto> _pendingTransactions = new();

    /// <summary>
    /// Optional formatter applied to category paths before display.
    /// </summary>
    public Func<string, string>? CategoryPathFormatter { get; set; }

    /// <summary>
    /// Gets category paths filtered by usage type based on CategoryUsageFilter.
    /// </summary>
    public IEnumerable<string> CategoryPaths => _allCategories
        .Where(c => CategoryUsageFilter == "All" || 
                    string.Equals(c.UsageType, CategoryUsageFilter, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(c.UsageType, "Either", StringComparison.OrdinalIgnoreCase))
        .OrderBy(c => c.FullPath)
        .Select(c => CategoryPathFormatter?.Invoke(c.FullPath ?? c.Name) ?? c.FullPath ?? c.Name);

    /// <summary>
    /// Supplies the pending transactions of every account, grouped per account.
    /// </summary>
    public Func<Task<IReadOnlyList<(Guid AccountId, string AccountName, IReadOnlyList<PendingTransactionDto> Transactions)>>>? GetAllAccountsTransactionsAsync { get; set; }

    /// <summary>
    /// Gets or sets consent for external AI data sharing (research + cloud LLMs).
    /// </summary>
    [ObservableProperty]
    private bool _useResearchAndCloudFallback = true;

    /// <summary>
    /// Enables Amazon order matching for transactions with "Amazon" in payee name.
    /// When enabled, shows matching orders and option to split transactions.
    /// </summary>
    [ObservableProperty]
    private bool _matchAmazonOrders = true;

    /// <summary>
    /// Available Amazon order matches for the current transaction.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<AmazonMatchCandidateViewModel> _amazonMatchCandidates = new();

    /// <summary>
    /// Items for the current order split being reviewed (queued up for user review).
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<SplitPreviewItemViewModel> _splitPreviewItems = new();

    private Queue<(Guid AccountId, string AccountName, IReadOnlyList<PendingTransactionDto> Transactions)> _accountQueue = new();
    
    /// <summary>
    /// Full list of pending transactions across all accounts, not filtered by categorization status.
    /// </summary>
    private List<PendingTransactionDto> _allPendingTransactions = new();
    
    /// <summary>
    /// Confirmed decisions for the current batch.
    /// </summary>
    private readonly List<UserDecision> _userDecisions = new();
    
    /// <summary>
    /// Decision queue for current batch - items that need user input.
    /// </summary>
    private readonly Queue<DecisionItem> _decisionQueue = new();
    
    /// <summary>
    /// Correlation IDs for AI requests in current batch.
    /// </summary>
    private readonly List<Guid> _aiRequests = new();

    /// <summary>
    /// Lookup items for the CategoryDropDown (category paths).
    /// </summary>
    public ObservableCollection<CategoryLookupItemWrapper> CategoryItems { get; } = new();

    /// <summary>
    /// Pending manually-detected transfers requiring user review/confirmation.
    /// Shown in the Transfers tab alongside auto-detected transfers from sync.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingTransfers))]
    [NotifyPropertyChangedFor(nameof(PendingTransferCount))]
    private ObservableCollection<TransferLinkViewModel> _pendingTransfers = new();

    /// <summary>
    /// Message describing transfer detection results after Apply.
    /// </summary>
    [ObservableProperty]
    private string _transferDetectionMessage = string.Empty;

    /// <summary>
    /// Transaction IDs that already have confirmed transfer rules (for delete-checkbox logic).
    /// </summary>
    private readonly HashSet<Guid> _confirmedTransferTransactionIds = new();

    private List<CategorySummaryDto> _allCategories = new();

    #endregion

    #region Events

    /// <summary>
    /// Raised when the assistant asks to be closed.
    /// </summary>
    public event EventHandler? CloseRequested;

    #endregion

    #region UI Toggle Properties

    /// <summary>
    /// True when an Amazon stale-data warning message is present.
    /// </summary>
    public bool ShowAmazonStaleWarning => !string.IsNullOrEmpty(AmazonStaleWarningMessage);

    /// <summary>
    /// True when split type should be Personal (inverse of IsSplitTypeBusiness).
    /// Used for RadioButton IsChecked binding.
    /// </summary>
    public bool IsSplitTypePersonal
    {
        // Both setter and getter go through IsSplitTypeBusiness, so the two radio buttons can
        // never disagree.
        get => !IsSplitTypeBusiness;
        set => IsSplitTypeBusiness = !value;
    }

    /// <summary>
    /// True when transaction type should be Personal (inverse of IsTransactionTypeBusiness).
    /// Used for RadioButton IsChecked binding.
    /// </summary>
    public bool IsTransactionTypePersonal
    {
        // Stores only the inverse in IsTransactionTypeBusiness, for the same reason as the split
        // type.
        get => !IsTransactionTypeBusiness;
        set => IsTransactionTypeBusiness = !value;
    }

    #endregion

    #region Split Categorization Properties

    /// <summary>
    /// The current item being categorized in the split.
    /// </summary>
    public SplitPreviewItemViewModel? CurrentSplitItem =>
        IsCategoringSplits && CurrentSplitIndex < SplitPreviewItems.Count
            ? SplitPreviewItems[CurrentSplitIndex]
            : null;

    /// <summary>
    /// Current split item number (1-based).
    /// </summary>
    public int CurrentSplitNumber => CurrentSplitIndex + 1;

    /// <summary>
    /// Total number of split items.
    /// </summary>
    public int TotalSplitCount => SplitPreviewItems.Count;

    /// <summary>
    /// True if currently in split item categorization.
    /// </summary>
    public bool ShowSplitCategorizationUI => IsCategoringSplits && CurrentSplitItem != null;

    /// <summary>
    /// True if back button should be enabled in split categorization.
    /// </summary>
    public bool CanGoBackInSplits => IsCategoringSplits && CurrentSplitIndex > 0;

    /// <summary>
    /// True if this is the last split item to categorize.
    /// </summary>
    public bool IsLastSplit => CurrentSplitIndex >= SplitPreviewItems.Count - 1;

    #endregion

    #region Split and Amazon Commands

    /// <summary>
    /// Accepts the selected category for the current split item and moves on.
    /// </summary>
    [RelayCommand]
    private async Task AcceptSplitCategoryAsync()
    {
        // CurrentSplitItem is null outside split mode or when the index is past the end of the
        // list.
        if (CurrentSplitItem == null)
            return;

        // Without a selection the item keeps whatever category it already had.
        if (SelectedSplitCategoryId.HasValue)
        {
            CurrentSplitItem.CategoryId = SelectedSplitCategoryId;
            var selectedItem = CategoryItems.FirstOrDefault(c => c.Id == SelectedSplitCategoryId);
            if (selectedItem != null)
                CurrentSplitItem.CategoryName = selectedItem.DisplayName;
        }

        _logger.LogDebug("Accepted category for split {Index}: '{Category}'", CurrentSplitIndex, CurrentSplitItem.CategoryName);

        // IsLastSplit is also true when the index is at or beyond Count - 1, so finishing never
        // steps past the list.
        if (IsLastSplit)
        {
            await FinalizeAmazonSplitsAsync();
        }
        else
        {
            CurrentSplitIndex++;
            // Re-read after the increment so the dropdown shows the next item's existing category,
            // or clears when it has none.
            SelectedSplitCategoryId = CurrentSplitItem?.CategoryId;
            await AutoCategorizeSplitAsync();
        }
    }

    /// <summary>
    /// Steps back one split item, or returns to the match view from the first item.
    /// </summary>
    [RelayCommand]
    private void GoBackInSplits()
    {
        // On the first item, stepping back leaves split mode and shows the match view again
        // instead of going below index 0.
        if (CurrentSplitIndex > 0)
        {
            CurrentSplitIndex--;
            SelectedSplitCategoryId = CurrentSplitItem?.CategoryId;
            return;
        }

        IsCategoringSplits = false;
        ShowAmazonMatchUI = true;
    }

    [RelayCommand]
    private void GoBack()
    {
        // Inside split mode, Back moves through the split items. Outside it, Back drops all Amazon
        // state for the transaction.
        if (IsCategoringSplits)
        {
            GoBackInSplits();
            return;
        }

        ResetAmazonState();
        CanGoBack = false;
    }

    /// <summary>
    /// Uses AI to categorize all uncategorized Amazon split items.
    /// </summary>
    [RelayCommand]
    private async Task CategorizeAmazonSplitsAsync()
    {
        if (SplitPreviewItems.Count == 0)
            return;

        _logger.LogInformation("AI categorizing {Count} Amazon split items", SplitPreviewItems.Count);

        // Each line's amount takes the sign of the current transaction whatever the sign stored on
        // the preview item. For example, an item of 12.50 on a charge with sign -1 is sent as
        // -12.50.
        var requests = SplitPreviewItems.Select(s => new SplitLineRequest
        {
            Description = s.Description,
            Amount = SplitSignForCurrentTransaction * Math.Abs(s.Amount),
            CategoryId = s.CategoryId,
            AmazonCategory = s.AmazonCategory
        }).ToList();

        // Only uncategorized items show the busy flag, since items that already have a category
        // are never overwritten below.
        foreach (var item in SplitPreviewItems.Where(s => !s.HasCategory))
            item.IsCategorizingAI = true;

        try
        {
            // With no current transaction, the empty Guid and today's date are sent in place of
            // the account and date.
            var suggestions = await _splitCoordinator.CategorizeSplitBatchAsync(
                requests,
                CurrentTransaction?.AccountId ?? Guid.Empty,
                CurrentTransaction?.Date ?? DateOnly.FromDateTime(DateTime.Today),
                _cts?.Token ?? default,
                null);

            // Suggestions are matched to items by position, and the loop stops at the shorter of
            // the two lists, so a short reply leaves the trailing items untouched.
            for (var i = 0; i < SplitPreviewItems.Count && i < suggestions.Count; i++)
            {
                var suggestion = suggestions[i];
                var item = SplitPreviewItems[i];
                // Categories the user already chose are kept, and a suggestion without an id is
                // ignored.
                if (item.HasCategory || !suggestion.SuggestedCategoryId.HasValue)
                    continue;

                item.CategoryId = suggestion.SuggestedCategoryId;
                // Prefers the suggested path, then the suggested name, then the full path of the
                // local category with that id. The result can be null if none of them is present.
                item.CategoryName = suggestion.SuggestedCategoryPath
                    ?? suggestion.SuggestedCategoryName
                    ?? _allCategories.FirstOrDefault(c => c.Id == suggestion.SuggestedCategoryId)?.FullPath;
                _logger.LogDebug("Categorized '{Item}' as '{Category}'", item.Description, item.CategoryName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to categorize Amazon split items");
        }
        finally
        {
            // The finally block clears the busy flag on every item even when the call throws, so
            // no spinner is left running.
            foreach (var item in SplitPreviewItems)
                item.IsCategorizingAI = false;
        }

        _logger.LogInformation("Completed categorization of Amazon splits");
    }

    /// <summary>
    /// Skips order matching and lets the user categorize the Amazon transaction manually.
    /// </summary>
    [RelayCommand]
    private void SkipAmazonMatching()
    {
        ShowAmazonMatchUI = false;
        ShowAmazonImportPrompt = false;
        ShowNoAmazonMatchesFound = false;
        IsAmazonTransaction = false;
        SelectedAmazonMatch = null;
        // Clears the candidates and previews so the split UI cannot show data from the abandoned
        // match.
        AmazonMatchCandidates.Clear();
        SplitPreviewItems.Clear();

        // Matches "Shopping" either as the name or as a top-level full path, case-insensitively.
        // If both fail, nothing is preselected.
        var shoppingCategory = _allCategories.FirstOrDefault(c =>
            c.Name.Equals("Shopping", StringComparison.OrdinalIgnoreCase) ||
            c.FullPath.Equals("Shopping", StringComparison.OrdinalIgnoreCase));

        if (shoppingCategory != null)
        {
            SelectedCategoryId = shoppingCategory.Id;
            _logger.LogInformation("Pre-selected 'Shopping' category for unmatched Amazon transaction '{Payee}'", CurrentTransaction?.PayeeDisplayName);
        }
        else
        {
            _logger.LogWarning("Could not find 'Shopping' category for Amazon transaction '{Payee}'", CurrentTransaction?.PayeeDisplayName);
        }

        _logger.LogInformation("User chose to categorize Amazon transaction manually: '{Payee}'", CurrentTransaction?.PayeeDisplayName);
    }

    /// <summary>
    /// Categorizes the split items of the selected order with AI and finalizes the splits.
    /// </summary>
    [RelayCommand]
    private async Task AutoCreateSplitsAsync()
    {
        if (SelectedAmazonMatch == null || CurrentTransaction == null)
            return;

        _logger.LogInformation("Auto-creating splits for order {OrderId} with {Count} items",
            SelectedAmazonMatch.AmazonOrderNumber, SplitPreviewItems.Count);

        // The match view is hidden while work is in progress, and the catch below shows it again
        // so the user can retry or skip.
        ShowAmazonMatchUI = false;

        try
        {
            if (SplitPreviewItems.Count > 0)
            {
                foreach (var item in SplitPreviewItems.Where(s => !s.HasCategory))
                    item.IsCategorizingAI = true;

                var requests = SplitPreviewItems.Select(s => new SplitLineRequest
                {
                    Description = s.Description,
                    Amount = SplitSignForCurrentTransaction * Math.Abs(s.Amount),
                    CategoryId = s.CategoryId,
                    AmazonCategory = s.AmazonCategory
                }).ToList();

                var suggestions = await _splitCoordinator.CategorizeSplitBatchAsync(
                    requests,
                    CurrentTransaction.AccountId,
                    CurrentTransaction.Date,
                    _cts?.Token ?? default,
                    null);

                // Same positional matching as CategorizeAmazonSplitsAsync: suggestion i belongs to
                // item i, and existing categories are never replaced.
                for (var i = 0; i < SplitPreviewItems.Count && i < suggestions.Count; i++)
                {
                    var suggestion = suggestions[i];
                    var item = SplitPreviewItems[i];
                    if (item.HasCategory || !suggestion.SuggestedCategoryId.HasValue)
                        continue;

                    item.CategoryId = suggestion.SuggestedCategoryId;
                    item.CategoryName = suggestion.SuggestedCategoryPath
                        ?? suggestion.SuggestedCategoryName
                        ?? _allCategories.FirstOrDefault(c => c.Id == suggestion.SuggestedCategoryId)?.FullPath;
                    _logger.LogDebug("Auto-categorized split '{Item}' as '{Category}'", item.Description, item.CategoryName);
                }

                // This reset is inside the try, so on failure the busy flags stay set while the
                // match view is shown again.
                foreach (var item in SplitPreviewItems)
                    item.IsCategorizingAI = false;
            }

            // Runs even when there are no preview items.
            await FinalizeAmazonSplitsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to auto-create Amazon splits");
            AiErrorMessage = "Failed to create splits: " + ex.Message;
            ShowAmazonMatchUI = true;
        }
    }

    /// <summary>
    /// Requests the Amazon import dialog, then re-checks data and matches for the current transaction.
    /// </summary>
    [RelayCommand]
    private async Task OpenAmazonImportAsync()
    {
        // The data check below runs right after the event is raised, so handlers that finish
        // synchronously affect what it finds.
        OpenAmazonImportRequested?.Invoke(this, EventArgs.Empty);

        if (CurrentTransaction != null)
        {
            await CheckAmazonDataAvailabilityAsync(CurrentTransaction.Date);
            if (HasAmazonDataForDate)
                await FindAmazonMatchesAsync();
        }
    }

    /// <summary>
    /// Clears every Amazon flag, including the data-availability flag, which SkipAmazonMatching
    /// leaves as it is.
    /// </summary>
    private void ResetAmazonState()
    {
        IsCurrentTransactionAmazon = false;
        HasAmazonDataForDate = false;
        ShowAmazonMatchUI = false;
        ShowAmazonImportPrompt = false;
        ShowNoAmazonMatchesFound = false;
        IsAmazonTransaction = false;
        SelectedAmazonMatch = null;
        AmazonMatchCandidates.Clear();
        SplitPreviewItems.Clear();
    }

    /// <summary>
    /// Manually searches Amazon orders for the current transaction.
    /// </summary>
    [RelayCommand]
    private async Task SearchAmazonOrdersAsync()
    {
        // Manual search needs both a current transaction and the optional matching service.
        if (CurrentTransaction == null || _amazonMatchingService == null)
            return;

        _logger.LogInformation("Manual Amazon search triggered for '{Payee}'", CurrentTransaction.PayeeDisplayName);
        IsAmazonTransaction = true;
        ShowNoAmazonMatchesFound = false;
        await FindAmazonMatchesAsync();
    }

    #endregion

    #region Activity Log Helpers

    /// <summary>
    /// True if there are any activity log entries.
    /// </summary>
    public bool HasActivityLog => ActivityLog.Count > 0;

    /// <summary>
    /// Adds an entry to the activity log and trims old entries.
    /// </summary>
    private void AddActivityLogEntry(string icon, string payee, string category, string? detail = null)
    {
        // Newest entries go to index 0, so the list stays most-recent-first and trimming drops the
        // oldest from the end.
        ActivityLog.Insert(0, new ActivityLogEntry(icon, payee, category, detail));

        // One insert at a time means removing a single entry keeps the count at
        // MaxActivityLogEntries.
        if (ActivityLog.Count > MaxActivityLogEntries)
            ActivityLog.RemoveAt(ActivityLog.Count - 1);

        // HasActivityLog is computed from the collection, so its change must be raised by hand
        // after each insert.
        OnPropertyChanged(nameof(HasActivityLog));
    }

    /// <summary>
    /// Starts the elapsed/estimated timer that ticks every second.
    /// </summary>
    private void StartCategorizationTimer(int totalCount)
    {
        // Stops any running timer first so a restart never leaves a second DispatcherTimer ticking
        // or a stale Tick handler attached.
        StopCategorizationTimer();
        _categorizationTimerTotalCount = totalCount;
        _categorizationStopwatch = Stopwatch.StartNew();
        CategorizationElapsedText = "0:00";
        CategorizationEstimatedText = "calculating...";
        _categorizationTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _categorizationTimer.Tick += OnCategorizationTimerTick;
        _categorizationTimer.Start();
    }

    /// <summary>
    /// Stops the categorization timer and clears display text.
    /// </summary>
    private void StopCategorizationTimer()
    {
        if (_categorizationTimer != null)
        {
            // Unhooks the handler before dropping the reference so the timer cannot keep calling
            // into this view model.
            _categorizationTimer.Tick -= OnCategorizationTimerTick;
            _categorizationTimer.Stop();
            _categorizationTimer = null;
        }
        _categorizationStopwatch?.Stop();
        _categorizationStopwatch = null;
        // Null (not empty) text is what this method leaves behind when no run is in progress.
        CategorizationElapsedText = null;
        CategorizationEstimatedText = null;
    }

    /// <summary>
    /// Timer tick: updates elapsed and estimated time display.
    /// </summary>
    private void OnCategorizationTimerTick(object? sender, EventArgs e)
    {
        // Guards against a tick queued before the stopwatch was cleared by
        // StopCategorizationTimer.
        if (_categorizationStopwatch is null) return;
        var elapsed = _categorizationStopwatch.Elapsed;
        // Switches to an hours format only from one hour up, so short runs read as "m:ss" (e.g.
        // 125 s shows "2:05").
        CategorizationElapsedText = elapsed.TotalHours >= 1
            ? elapsed.ToString(@"h\:mm\:ss")
            : elapsed.ToString(@"m\:ss");

        // Only estimate after a few items have been processed to avoid wild swings
        var processed = IsRunningAIForRemaining ? AiProcessedCount : ProcessedCount;
        // Needs at least 3 processed items and 3 seconds elapsed before projecting, and the total
        // guard keeps a zero-count run from estimating. Example: 6 processed in 12 s gives 0.5 per
        // second; with 40 total, 34 remain, so the estimate is 68 s, shown as "~1:08".
        if (processed >= 3 && elapsed.TotalSeconds >= 3 && _categorizationTimerTotalCount > 0)
        {
            var rate = processed / elapsed.TotalSeconds;
            var remaining = _categorizationTimerTotalCount - processed;
            // A zero rate yields 0 instead of dividing by zero. Math.Max below clamps the result
            // when processed has passed the total, which would otherwise give a negative TimeSpan.
            var estSeconds = rate > 0 ? remaining / rate : 0;
            var est = TimeSpan.FromSeconds(Math.Max(0, estSeconds));
            CategorizationEstimatedText = est.TotalHours >= 1
                ? $"~{est:h\\:mm\\:ss}"
                : $"~{est:m\\:ss}";
        }
        else if (processed > 0)
        {
            CategorizationEstimatedText = "calculating...";
        }
    }

    #endregion
}
