using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Commands.ApplyRecategorization;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Queries.GetUnusedCategoriesAfterRun;
using RenlaRa.Application.AI.Commands.RevertRecategorization;
using RenlaRa.Application.AI.Services;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categorization.Services;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Categorization;
using RenlaRa.Application.Transactions.Queries.GetTransactionsForRecategorization;
using RenlaRa.Application.Categories.Commands.DeleteCategory;
using RenlaRa.Application.Categories.Queries.GetCategoryLookup;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Tools;

/// <summary>
/// ViewModel for the AI-powered Transaction Recategorization tool.
/// Implements a multi-phase workflow with dynamic AI provider selection:
/// 1. Setup - Configure filters, category set preference, and select AI providers
/// 2. Processing - Run N-way ensemble voting across selected AI providers
/// 3. Review - Preview changes with side-by-side vote comparison
/// 4. Apply - Update database with final categories
///
/// Providers are discovered dynamically from IEnumerable&lt;IAICategorizationProvider&gt; —
/// whatever providers are registered and enabled appear as checkboxes.
/// </summary>
public partial class RecategorizationToolViewModel : ViewModelBase, INavigationAware
{
    private readonly IMediator _mediator;
    private readonly IEnsembleCategorizationService _ensembleService;
    private readonly ICacheInvalidationService? _cacheInvalidation;
    private readonly IEnumerable<IAICategorizationProvider>? _aiProviders;
    private readonly IChatAIService? _chatAIService;
    private readonly IDesktopSettingsService? _settingsService;
    private CancellationTokenSource? _processingCts;
    private bool _userCancelled;
    private IReadOnlyDictionary<Guid, string>? _categoryLookupCache;

    // ========================================
    // Phase Management
    // ========================================

    [ObservableProperty]
    private RecatPhase _currentPhase = RecatPhase.Setup;

    public bool IsSetupPhase => CurrentPhase == RecatPhase.Setup;
    public bool IsAnalysisPhase => CurrentPhase == RecatPhase.Analysis;
    public bool IsProcessingPhase => CurrentPhase == RecatPhase.Processing;
    public bool IsPreviewPhase => CurrentPhase == RecatPhase.Preview;
    public bool IsConflictResolutionPhase => CurrentPhase == RecatPhase.ConflictResolution;
    public bool IsApplyingPhase => CurrentPhase == RecatPhase.Applying;
    public bool IsSummaryPhase => CurrentPhase == RecatPhase.Summary;

    partial void OnCurrentPhaseChanged(RecatPhase value)
    {
        OnPropertyChanged(nameof(IsSetupPhase));
        OnPropertyChanged(nameof(IsAnalysisPhase));
        OnPropertyChanged(nameof(IsProcessingPhase));
        OnPropertyChanged(nameof(IsPreviewPhase));
        OnPropertyChanged(nameof(IsConflictResolutionPhase));
        OnPropertyChanged(nameof(IsApplyingPhase));
        OnPropertyChanged(nameof(IsSummaryPhase));
    }

    // ========================================
    // Setup Phase Properties - Filters
    // ========================================

    [ObservableProperty]
    private DateTime? _filterStartDate;

    [ObservableProperty]
    private DateTime? _filterEndDate;

    [ObservableProperty]
    private Guid? _filterAccountId;

    // ========================================
    // Processing Options
    // ========================================

    [ObservableProperty]
    private bool _skipTransfers = true;   // Default ON

    [ObservableProperty]
    private bool _skipSplits = true;       // Default ON

    [ObservableProperty]
    private bool _includeAmazonMatching = true;

    /// <summary>
    /// When true, existing transaction categories are cleared before re-AI categorization.
    /// Categorized groups get re-voted instead of being skipped as already-categorized.
    /// </summary>
    [ObservableProperty]
    private bool _replaceExistingCategories = false;

    /// <summary>
    /// ComboBox items for category set preference (display text).
    /// </summary>
    public string[] CategorySetOptions { get; } = ["AI Decides Type", "Tag as Personal", "Tag as Business"];

    /// <summary>
    /// ComboBox SelectedIndex mapped to CategorySetPreference enum.
    /// </summary>
    public int SelectedCategorySetIndex
    {
        // The index casts directly to and from the enum, so the order of CategorySetOptions must
        // match the values of CategorySetPreference.
        get => (int)SelectedCategorySet;
        set
        {
            SelectedCategorySet = (CategorySetPreference)value;
            OnPropertyChanged();
        }
    }

    [ObservableProperty]
    private CategorySetPreference _selectedCategorySet = CategorySetPreference.AiDecide;

    // ========================================
    // Dynamic Provider Selection
    // ========================================

    /// <summary>
    /// Available providers discovered at runtime via IEnumerable&lt;IAICategorizationProvider&gt;.
    /// Each provider name appears as a checkbox in the setup phase.
    /// </summary>
    public ObservableCollection<string> AvailableProviders { get; } = [];

    /// <summary>
    /// Selected provider names for the current analysis run.
    /// </summary>
    public ObservableCollection<string> SelectedProviders { get; } = [];

    [ObservableProperty]
    private decimal _autoApplyThreshold = 0.85m;

    [ObservableProperty]
    private decimal _minimumVoteConfidence = 0.30m;

    // ========================================
    // Processing Phase Properties
    // ========================================

    [ObservableProperty]
    private int _totalTransactions;

    [ObservableProperty]
    private int _totalPayeeGroups;

    [ObservableProperty]
    private int _amazonTransactionCount;

    [ObservableProperty]
    private int _processedCount;

    [ObservableProperty]
    private decimal _progressPercentage;

    [ObservableProperty]
    private string? _currentPayee;

    [ObservableProperty]
    private string? _currentProvider;

    [ObservableProperty]
    private string? _currentPhaseLabel;

    // ========================================
    // Live Voting Phase Properties
    // ========================================

    [ObservableProperty]
    private int _completedGroupCount;

    /// <summary>
    /// Live count of groups where all providers agreed (unanimous or session-inherited).
    /// </summary>
    [ObservableProperty]
    private int _liveUnanimousCount;

    /// <summary>
    /// Live count of majority groups.
    /// </summary>
    [ObservableProperty]
    private int _liveMajorityCount;

    /// <summary>
    /// Live count of conflict groups.
    /// </summary>
    [ObservableProperty]
    private int _liveConflictCount;

    /// <summary>
    /// Live count of errors.
    /// </summary>
    [ObservableProperty]
    private int _liveErrorCount;

    /// <summary>
    /// Live count of skipped groups.
    /// </summary>
    [ObservableProperty]
    private int _liveSkippedCount;

    /// <summary>
    /// Name of the payee group currently being voted on.
    /// </summary>
    [ObservableProperty]
    private string? _currentGroupName;

    /// <summary>
    /// Transaction count in the current group.
    /// </summary>
    [ObservableProperty]
    private int _currentGroupTxnCount;

    /// <summary>
    /// Consensus text shown after all providers vote (e.g., "Unanimous → Salary (94%)").
    /// </summary>
    [ObservableProperty]
    private string? _currentGroupConsensusText;

    /// <summary>
    /// Whether the current group has a consensus result yet.
    /// </summary>
    [ObservableProperty]
    private bool _currentGroupHasConsensus;

    // ========================================
    // Preview Phase Properties
    // ========================================

    [ObservableProperty]
    private int _changedCount;

    [ObservableProperty]
    private int _unchangedCount;

    [ObservableProperty]
    private int _conflictCount;

    [ObservableProperty]
    private PayeeGroupResult? _currentConflict;

    [ObservableProperty]
    private int _conflictIndex;

    [ObservableProperty]
    private int _totalConflicts;

    [ObservableProperty]
    private Guid? _selectedConflictCategoryId;

    [ObservableProperty]
    private string? _newCategoryName;

    // ========================================
    // Summary Phase Properties
    // ========================================

    [ObservableProperty]
    private int _amazonMatchedCount;

    [ObservableProperty]
    private int _unanimousCount;

    [ObservableProperty]
    private int _majorityCount;

    [ObservableProperty]
    private Guid? _lastRunId;

    [ObservableProperty]
    private bool _canUndo;

    // ========================================
    // General Properties
    // ========================================

    [ObservableProperty]
    private string? _statusMessage;

    // ========================================
    // Collections
    // ========================================

    /// <summary>
    /// Votes received for the payee group currently being processed.
    /// </summary>
    public ObservableCollection<EnsembleActivityItem> CurrentGroupVotes { get; } = [];

    /// <summary>
    /// Activity stream showing what each provider is doing per group.
    /// </summary>
    public ObservableCollection<EnsembleActivityItem> ActivityLog { get; } = [];

    /// <summary>
    /// Per-provider status cards for the live voting view.
    /// </summary>
    public ObservableCollection<ProviderStatusItem> ProviderStatuses { get; } = [];

    /// <summary>
    /// All payee group results for iterative conflict resolution.
    /// </summary>
    public ObservableCollection<PayeeGroupResult> PayeeGroupResults { get; } = [];

    /// <summary>
    /// Groups that have been marked as transfers.
    /// </summary>
    public IEnumerable<PayeeGroupResult> TransferMarkedGroups =>
        PayeeGroupResults.Where(r => r.MarkedAsTransfer);

    /// <summary>
    /// True if any groups have been marked as transfers.
    /// </summary>
    public bool HasTransferMarkedGroups => PayeeGroupResults.Any(r => r.MarkedAsTransfer);

    /// <summary>
    /// Amazon matching results for display.
    /// </summary>
    public ObservableCollection<AmazonMatchResult> AmazonResults { get; } = [];

    /// <summary>
    /// All groups needing conflict resolution (groups where providers disagreed).
    /// These are presented one at a time for user review.
    /// </summary>
    public IEnumerable<PayeeGroupResult> ConflictGroups => PayeeGroupResults
        .Where(r => r.ConsensusType == ConsensusType.NoConsensus);

    /// <summary>
    /// Shared category items for the current conflict's combobox.
    /// Loaded when processing starts and shared by all conflicts of the run.
    /// </summary>
    public ObservableCollection<CategoryLookupItemWrapper> ConflictCategoryItems { get; } = [];

    /// <summary>
    /// Categories detected as unused after a recategorization run.
    /// Displayed in an expander on the Summary phase so the user can review/delete them.
    /// </summary>
    public ObservableCollection<UnusedCategoryDto> UnusedCategories { get; } = [];

    // ========================================
    // Computed Properties
    // ========================================

    // ConflictDisplayIndex — 1-based display value for UI (e.g., "Conflict 1 of 5")
    public int ConflictDisplayIndex => ConflictIndex + 1;

    partial void OnConflictIndexChanged(int value)
    {
        OnPropertyChanged(nameof(ConflictDisplayIndex));
        OnPropertyChanged(nameof(CanGoBackConflict));
    }

    // HasConflicts — True if any groups require user review
    public bool HasConflicts => ConflictCount > 0;

    partial void OnConflictCountChanged(int value)
    {
        OnPropertyChanged(nameof(HasConflicts));
    }

    // CanGoBackConflict — True if user can navigate to the previous conflict
    public bool CanGoBackConflict => ConflictIndex > 0;

    public RecategorizationToolViewModel(
        IMediator mediator,
        IEnsembleCategorizationService ensembleService,
        ICacheInvalidationService? cacheInvalidation = null,
        IEnumerable<IAICategorizationProvider>? aiProviders = null,
        ILogger<RecategorizationToolViewModel>? logger = null,
        IChatAIService? chatAIService = null,
        IDesktopSettingsService? settingsService = null)
    {
        _mediator = mediator;
        _ensembleService = ensembleService;
        _cacheInvalidation = cacheInvalidation;
        _aiProviders = aiProviders;
        _chatAIService = chatAIService;
        _settingsService = settingsService;
        Logger = logger;
    }

    // ========================================
    // Commands
    // ========================================

    [RelayCommand]
    private async Task StartAnalysisAsync()
    {
        if (SelectedProviders.Count == 0)
        {
            StatusMessage = "Please select at least one AI provider.";
            return;
        }

        CurrentPhase = RecatPhase.Analysis;
        StatusMessage = "Loading transactions...";

        try
        {
            await RunProcessingAsync();
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Error during analysis phase");
            StatusMessage = $"Error: {ex.Message}";
            CurrentPhase = RecatPhase.Setup;
        }
    }

    private async Task RunProcessingAsync()
    {
        CurrentPhase = RecatPhase.Processing;
        // The flag is reset before each run so that only a Cancel during this run shows the
        // cancelled message and resets the view.
        _userCancelled = false;
        _processingCts = new CancellationTokenSource();

        try
        {
            var options = new EnsembleOptions(
                ProviderNames: [.. SelectedProviders],
                AutoApplyThreshold: AutoApplyThreshold,
                SkipTransfers: SkipTransfers,
                SkipSplits: SkipSplits,
                IncludeAmazonMatching: IncludeAmazonMatching,
                ReplaceExistingCategories: ReplaceExistingCategories,
                CategorySet: SelectedCategorySet,
                MinimumVoteConfidence: MinimumVoteConfidence);

            var query = new GetTransactionsForRecategorizationQuery(
                AccountId: FilterAccountId,
                StartDate: FilterStartDate,
                EndDate: FilterEndDate);

            var transactions = await _mediator.Send(query, _processingCts.Token);

            // Pre-load category lookup for skipped-group display
            var allCategories = await _mediator.Send(new GetCategoryLookupQuery(false, false), _processingCts.Token);
            // ToDictionary throws on a duplicate Id. The run then fails through the general catch
            // below.
            var categoryLookupCache = allCategories.ToDictionary(c => c.Id, c => c.Name);

            // Cache category lookup for per-conflict comboboxes (one instance shared via two-way binding)
            _categoryLookupCache = categoryLookupCache;
            ConflictCategoryItems.Clear();
            foreach (var cat in allCategories)
            {
                ConflictCategoryItems.Add(new CategoryLookupItemWrapper(cat.Id, cat.Name, cat.Type));
            }

            TotalTransactions = transactions.Count;
            StatusMessage = $"Found {TotalTransactions} transactions. Processing...";

            // Progress<T> posts its callback to the context captured at construction, so these
            // UI-bound updates run on the thread that started the run.
            var progress = new Progress<EnsembleProgress>(p =>
            {
                ProcessedCount = p.Completed;
                // The total is guarded so that zero groups shows 0% instead of dividing by zero.
                // For example, 3 of 12 completed gives 25.
                ProgressPercentage = p.Total > 0
                    ? (decimal)p.Completed / p.Total * 100
                    : 0;
                CurrentPayee = p.CurrentPayee;
                CurrentProvider = p.CurrentProvider;
                CurrentPhaseLabel = p.Phase;

                // TotalPayeeGroups is set only from the first report with a nonzero total, and
                // later reports do not change it. It is overwritten with the service result after
                // the run.
                if (TotalPayeeGroups == 0 && p.Total > 0)
                    TotalPayeeGroups = p.Total;
            });

            // Reset live counters
            CompletedGroupCount = 0;
            LiveUnanimousCount = 0;
            LiveMajorityCount = 0;
            LiveConflictCount = 0;
            LiveErrorCount = 0;
            LiveSkippedCount = 0;
            CurrentGroupVotes.Clear();
            ActivityLog.Clear();
            ProviderStatuses.Clear();

            // Initialize provider status items from selected providers
            foreach (var name in SelectedProviders)
            {
                ProviderStatuses.Add(new ProviderStatusItem(name));
            }

            // Wire up activity stream + derived live counters
            var activityProgress = new Progress<EnsembleActivityItem>(item =>
            {
                // New items are inserted at index 0 so the log shows the newest first.
                ActivityLog.Insert(0, item);

                switch (item.ActivityType)
                {
                    case "GroupStart":
                        CurrentGroupName = item.PayeeName;
                        CurrentGroupTxnCount = item.TransactionCount;
                        CurrentGroupVotes.Clear();
                        CurrentGroupHasConsensus = false;
                        CurrentGroupConsensusText = null;
                        // Reset provider cards for new group
                        foreach (var ps in ProviderStatuses)
                        {
                            ps.Reset();
                            ps.SetActive();
                        }
                        break;

                    case "ProviderVote":
                        CurrentGroupVotes.Add(item);
                        // A vote from a provider with no status card is still logged, but no card
                        // is updated.
                        var votingProvider = ProviderStatuses.FirstOrDefault(ps => ps.ProviderName == item.ProviderName);
                        votingProvider?.SetVote(item.CategoryPath, item.Confidence, item.Reasoning);
                        break;

                    case "Consensus":
                        CurrentGroupHasConsensus = true;
                        CurrentGroupConsensusText =
                            $"{item.ConsensusLabel} → {item.CategoryPath}  ({item.Confidence:P0})";
                        CompletedGroupCount++;
                        switch (item.ConsensusType)
                        {
                            case ConsensusType.Unanimous:
                            case ConsensusType.SessionInherited:
                                LiveUnanimousCount++;
                                break;
                            case ConsensusType.Majority:
                            case ConsensusType.WeightedWin:
                                LiveMajorityCount++;
                                break;
                            case ConsensusType.NoConsensus:
                                LiveConflictCount++;
                                break;
                        }
                        break;

                    case "Skipped":
                        CompletedGroupCount++;
                        LiveSkippedCount++;
                        // Skipped groups add to both the skipped and unanimous counts, so the live
                        // buckets can sum to more than the completed count.
                        LiveUnanimousCount++; // already-categorized groups count as agreement
                        // Reset provider cards for skipped group
                        foreach (var ps in ProviderStatuses)
                        {
                            ps.Reset();
                        }
                        break;

                    case "Error":
                        // Errors do not increase CompletedGroupCount.
                        LiveErrorCount++;
                        break;
                }
            });

            var ensembleResult = await _ensembleService.RunEnsembleAsync(
                transactions, options, progress, activityProgress,
                categoryLookupCache, _processingCts.Token);

            // Populate UI with payee group results
            PayeeGroupResults.Clear();
            foreach (var result in ensembleResult.PayeeGroupResults)
                PayeeGroupResults.Add(result);

            AmazonResults.Clear();
            foreach (var result in ensembleResult.AmazonResults)
                AmazonResults.Add(result);

            // Update summary
            TotalPayeeGroups = ensembleResult.TotalPayeeGroups;
            AmazonTransactionCount = ensembleResult.AmazonResults.Count;
            ChangedCount = ensembleResult.ChangedByConsensus;
            ConflictCount = ensembleResult.ConflictCount;
            // Unchanged is derived from the totals. For example, 40 groups with 12 changed by
            // consensus gives 28 unchanged; this figure includes conflicts and skipped groups.
            UnchangedCount = ensembleResult.TotalPayeeGroups - ensembleResult.ChangedByConsensus;

            // Auto-exclude conflict groups from Apply
            foreach (var group in PayeeGroupResults.Where(r => r.NeedsUserReview))
                group.IsIncluded = false;

            // Auto-exclude groups below per-group confidence threshold
            foreach (var group in PayeeGroupResults.Where(r => !r.NeedsUserReview && !r.WasSkipped))
                group.IsIncluded = group.ConsensusConfidence >= AutoApplyThreshold;

            CurrentPhase = RecatPhase.Preview;
            StatusMessage = $"Processing complete: {ChangedCount} changes, {ConflictCount} conflicts";
        }
        catch (OperationCanceledException)
        {
            // A cancellation that the user did not trigger (a timeout, for example) also returns
            // the view to Setup, since Cancel can no longer reach a finished run.
            if (_userCancelled)
            {
                StatusMessage = "Processing cancelled.";
                ResetToSetup();
            }
            else
            {
                StatusMessage = "Processing was interrupted.";
                CurrentPhase = RecatPhase.Setup;
            }
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Error during processing phase");
            // A general failure returns the view to Setup here, because StartAnalysisAsync's own
            // catch never sees errors caught here.
            StatusMessage = $"Error: {ex.Message}";
            CurrentPhase = RecatPhase.Setup;
        }
        finally
        {
            // The source is disposed and nulled so that a Cancel issued after processing ends
            // finds null and cannot cancel a disposed source.
            _processingCts?.Dispose();
            _processingCts = null;
        }
    }

    // ========================================
    // Iterative Conflict Resolution Commands
    // ========================================

    /// <summary>
    /// Resolves the current conflict with a user-selected category, then advances to the next conflict.
    /// Also auto-resolves all other conflicts for the same payee (since they'd be identical).
    /// </summary>
    [RelayCommand]
    private void ResolveConflict(Guid categoryId)
    {
        if (CurrentConflict == null) return;

        // The override is stored on the group and IsIncluded is set to true, which reverses the
        // auto-exclusion made when results were loaded.
        CurrentConflict.UserOverrideCategoryId = categoryId;
        CurrentConflict.IsIncluded = true;

        // Auto-resolve any other conflicts for the same payee
        AutoResolveSimilarConflicts(CurrentConflict.NormalizedPayee, categoryId);

        AdvanceConflict();
    }

    /// <summary>
    /// Skips the current conflict (excludes from apply), then advances to the next.
    /// </summary>
    [RelayCommand]
    private void SkipConflict()
    {
        if (CurrentConflict == null) return;

        CurrentConflict.IsIncluded = false;
        AdvanceConflict();
    }

    /// <summary>
    /// Marks the current conflict as a transfer (excludes from apply, tracks in TransferMarkedGroups), then advances.
    /// </summary>
    [RelayCommand]
    private void MarkAsTransfer()
    {
        if (CurrentConflict == null) return;

        CurrentConflict.IsIncluded = false;
        CurrentConflict.MarkedAsTransfer = true;
        AdvanceConflict();
    }

    /// <summary>
    /// Goes back to the previous conflict for re-review.
    /// Repopulates SelectedConflictCategoryId from the conflict's stored override.
    /// </summary>
    [RelayCommand]
    private void GoBackConflict()
    {
        // The guard stops ConflictIndex from going negative, which would throw on the list index
        // below.
        if (ConflictIndex <= 0) return;

        ConflictIndex--;
        // The index is applied to the same NeedsUserReview filter that AdvanceConflict uses, so
        // both commands must keep that filter for navigation to line up.
        var allConflicts = PayeeGroupResults.Where(r => r.NeedsUserReview).ToList();
        CurrentConflict = allConflicts[ConflictIndex];

        // Repopulate ComboBox selection from the conflict's existing override
        SelectedConflictCategoryId = CurrentConflict.UserOverrideCategoryId ?? null;

        // Clear inline create field for fresh state
        NewCategoryName = null;
    }

    /// <summary>
    /// Enters conflict resolution mode — shows one conflict at a time for user review.
    /// </summary>
    [RelayCommand]
    private void StartConflictResolution()
    {
        // Review works over NeedsUserReview, while ConflictGroups and the conflict export filter
        // on NoConsensus. Whether these two sets are the same depends on PayeeGroupResult.
        var conflicts = PayeeGroupResults.Where(r => r.NeedsUserReview).ToList();
        if (conflicts.Count == 0)
            return;

        // TotalConflicts is captured once here and is not recomputed as conflicts are resolved.
        TotalConflicts = conflicts.Count;
        ConflictIndex = 0;
        CurrentConflict = conflicts[0];
        SelectedConflictCategoryId = null;
        CurrentPhase = RecatPhase.ConflictResolution;
    }

    /// <summary>
    /// Resolves the current conflict using the ComboBox selection, then advances to the next.
    /// Auto-resolves all other conflicts for the same payee (since they'd be identical).
    /// </summary>
    [RelayCommand]
    private void ResolveCurrentConflict()
    {
        // Resolution needs an explicit ComboBox choice; with no selection, nothing changes and the
        // index does not advance.
        if (CurrentConflict == null || SelectedConflictCategoryId == null) return;

        CurrentConflict.UserOverrideCategoryId = SelectedConflictCategoryId.Value;
        CurrentConflict.IsIncluded = true;

        // Auto-resolve any other conflicts for the same payee
        AutoResolveSimilarConflicts(CurrentConflict.NormalizedPayee, SelectedConflictCategoryId.Value);

        // Clear for next conflict
        SelectedConflictCategoryId = null;

        AdvanceConflict();
    }

    /// <summary>
    /// Returns to the preview screen from conflict resolution mode.
    /// </summary>
    [RelayCommand]
    private void BackToPreview()
    {
        CurrentPhase = RecatPhase.Preview;
    }

    /// <summary>
    /// Looks up a payee via AI from the current conflict's payee, then applies the result.
    /// Opens the PayeeLookupDialog pre-populated with the conflict's display payee name.
    /// </summary>
    [RelayCommand]
    private async Task LookupCurrentConflictPayeeAsync()
    {
        if (CurrentConflict == null || _chatAIService == null)
            return;

        var payeeToLookup = CurrentConflict.DisplayPayee;
        if (string.IsNullOrWhiteSpace(payeeToLookup))
            return;

        var lookupViewModel = new RenlaRa.Desktop.ViewModels.Banking.PayeeLookupDialogViewModel(
            _chatAIService,
            _mediator,
            payeeToLookup,
            CurrentConflict.RepresentativeMemo);

        lookupViewModel.OnCategoryApplied = (categoryId, categoryName) =>
        {
            // The ID returned by the dialog becomes the selection. If the category is missing from
            // the shared list, it is added with type "Expense" whatever its real type, so the
            // ComboBox can show it.
            SelectedConflictCategoryId = categoryId;
            if (!ConflictCategoryItems.Any(c => c.Id == categoryId))
            {
                ConflictCategoryItems.Add(new CategoryLookupItemWrapper(categoryId, categoryName, "Expense"));
            }
        };

        var dialog = new RenlaRa.Desktop.Views.Banking.PayeeLookupDialog
        {
            DataContext = lookupViewModel
        };

        // Fire and forget - start querying the providers while the dialog opens
        lookupViewModel.QueryAllProvidersAsync();

        // A modal dialog with an owner is used only on the classic desktop lifetime. Otherwise the
        // dialog is shown non-modally and this method returns at once.
        if (Avalonia.Application.Current?.ApplicationLifetime is
            Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
            desktop.MainWindow is { } owner)
        {
            await dialog.ShowDialog(owner);
        }
        else
        {
            dialog.Show();
        }
    }

    /// <summary>
    /// Creates a new category from the inline text field and auto-applies it to the current conflict.
    /// </summary>
    [RelayCommand]
    private async Task CreateAndApplyCategoryAsync()
    {
        if (string.IsNullOrWhiteSpace(NewCategoryName) || CurrentConflict == null)
            return;

        try
        {
            // The name is trimmed before parent lookup and creation, so surrounding whitespace
            // cannot cause a mismatch or end up in the stored name.
            var parentId = InferParentCategory(NewCategoryName.Trim());

            var request = new CreateCategoryRequest
            {
                Name = NewCategoryName.Trim(),
                ParentId = parentId,
                Type = CurrentConflict.RepresentativeAmount < 0
                    ? CategoryType.Expense
                    : CategoryType.Income,
                UsageType = CategoryUsageType.Personal
            };

            var categoryId = await _mediator.Send(new CreateCategoryCommand(request));

            // Find parent name for display
            var parentName = parentId is not null
                ? ConflictCategoryItems.FirstOrDefault(c => c.Id == parentId)?.Name ?? ""
                : "";

            // Build display text matching how existing categories are shown
            var displayName = string.IsNullOrEmpty(parentName)
                ? NewCategoryName.Trim()
                : $"{parentName}:{NewCategoryName.Trim()}";

            ConflictCategoryItems.Add(new CategoryLookupItemWrapper(categoryId, displayName, request.Type.ToString()));

            CurrentConflict.UserOverrideCategoryId = categoryId;
            CurrentConflict.IsIncluded = true;

            // Auto-resolve any other conflicts for the same payee
            AutoResolveSimilarConflicts(CurrentConflict.NormalizedPayee, categoryId);

            NewCategoryName = null;
            AdvanceConflict();
        }
        catch (Exception ex)
        {
            // NewCategoryName is still set here because it is cleared only on success, so the log
            // records the name that failed.
            Logger?.LogError(ex, "Failed to create category '{Name}'", NewCategoryName);
            StatusMessage = $"Failed to create category: {ex.Message}";
        }
    }

    /// <summary>
    /// Attempts to find a parent category from ConflictCategoryItems by matching
    /// the proposed category name against known parent suggestions.
    /// </summary>
    private Guid? InferParentCategory(string categoryName)
    {
        // Known parent inference rules for categories AI commonly suggests
        var parentMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["HOA Fees"] = "Housing",
            ["HOA"] = "Housing",
            ["Gym Membership"] = "Health & Wellness",
            ["Gym"] = "Health & Wellness",
            ["Pet Insurance"] = "Pets",
            ["Vet"] = "Pets",
            ["Veterinary"] = "Pets",
            ["Toll"] = "Auto & Transport",
            ["Tolls"] = "Auto & Transport",
            ["Parking"] = "Auto & Transport",
            ["Streaming"] = "Software & Subscriptions",
            ["Cloud Storage"] = "Software & Subscriptions",
        };

        // Only an exact, case-insensitive match on the whole name is looked up; "Gym Fees" finds
        // nothing. The parent must also already exist among the loaded items, otherwise the result
        // is null.
        if (parentMap.TryGetValue(categoryName, out var parentName))
        {
            var parent = ConflictCategoryItems.FirstOrDefault(c =>
                c.Name.Equals(parentName, StringComparison.OrdinalIgnoreCase));
            return parent?.Id;
        }

        // No parent inference
        return null;
    }

    /// <summary>
    /// Advances to the next conflict, or returns to preview when done.
    /// </summary>
    private void AdvanceConflict()
    {
        // The list is rebuilt on every advance from NeedsUserReview, and ConflictIndex indexes
        // into it. Resolving a conflict here does not remove it from the list, because the filter
        // is NeedsUserReview and not the override, so auto-resolved groups are still visited in
        // order.
        var conflicts = PayeeGroupResults.Where(r => r.NeedsUserReview).ToList();
        ConflictIndex++;
        SelectedConflictCategoryId = null;
        NewCategoryName = null;

        // The setter above already raises a change when the value differs. This extra notification
        // forces the ComboBox to clear even when the value was already null.
        OnPropertyChanged(nameof(SelectedConflictCategoryId));

        // When the index passes the last conflict, CurrentConflict becomes null and the view
        // returns to Preview. Later resolve, skip or transfer commands then return early on their
        // null check.
        if (ConflictIndex < conflicts.Count)
        {
            CurrentConflict = conflicts[ConflictIndex];
        }
        else
        {
            CurrentConflict = null;
            CurrentPhase = RecatPhase.Preview;
        }
    }

    /// <summary>
    /// Applies the selected changes to the database.
    /// Conflict groups with user overrides get their chosen category.
    /// Non-conflict groups with high consensus confidence are auto-included.
    /// </summary>
    [RelayCommand]
    private async Task ApplyChangesAsync()
    {
        CurrentPhase = RecatPhase.Applying;
        StatusMessage = "Applying changes...";

        try
        {
            // All groups are sent, included and excluded. Choosing which to apply from IsIncluded
            // and the overrides happens in the command handler.
            var command = new ApplyRecategorizationCommand(
                PayeeGroupResults: [.. PayeeGroupResults],
                AmazonResults: [.. AmazonResults],
                ProvidersUsed: string.Join(",", SelectedProviders),
                CategorySet: SelectedCategorySet);

            var applyResult = await _mediator.Send(command);

            LastRunId = applyResult.RunId;
            CanUndo = true;

            ChangedCount = applyResult.AppliedCount;
            // These counts are computed from the consensus types of every group, not from what was
            // actually applied. The Majority count here leaves out WeightedWin, unlike the live
            // counter.
            UnanimousCount = PayeeGroupResults.Count(r =>
                r.ConsensusType == ConsensusType.Unanimous || r.ConsensusType == ConsensusType.SessionInherited);
            MajorityCount = PayeeGroupResults.Count(r =>
                r.ConsensusType == ConsensusType.Majority);

            // Invalidate caches — categories may have been created/merged
            _cacheInvalidation?.InvalidateTransactions("RecategorizationApplied");
            _cacheInvalidation?.InvalidateAll("RecategorizationApplied");

            // Detect categories that are no longer used by any transaction
            try
            {
                // Build the set of AI-suggested non-standard parent names so we can
                // scope unused detection to this run only. Parent names are never
                // assigned directly to transactions (transactions are classified at
                // the child level), so IsNonStandardParent catches them reliably.
                IReadOnlySet<string>? parentNameFilter = null;
                // The filter is built only when existing categories were replaced. A null filter
                // leaves the unused-category query unscoped by parent name.
                if (ReplaceExistingCategories && _categoryLookupCache is not null)
                {
                    var nonStandardParents = _categoryLookupCache.Values
                        .Where(path => path.Contains(':'))
                        .Select(path => path[..path.IndexOf(':')])
                        .Where(parent => CategoryCleanupService.IsNonStandardParent(parent))
                        .ToHashSet(StringComparer.OrdinalIgnoreCase);

                    if (nonStandardParents.Count > 0)
                    {
                        parentNameFilter = nonStandardParents;
                    }
                }

                var unused = await _mediator.Send(
                    new GetUnusedCategoriesAfterRunQuery(applyResult.RunId, parentNameFilter));
                UnusedCategories.Clear();
                foreach (var cat in unused)
                    UnusedCategories.Add(cat);
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Failed to detect unused categories after recategorization run");
            }

            CurrentPhase = RecatPhase.Summary;

            // Report skipped groups if any
            if (applyResult.SkippedCount > 0)
            {
                StatusMessage = $"Re-categorized {ChangedCount} groups. {applyResult.SkippedCount} groups skipped (category not found).";
                Logger?.LogWarning("Skipped {Count} groups during apply: {Payees}",
                    applyResult.SkippedCount, string.Join(", ", applyResult.SkippedPayees));
            }
            else
            {
                StatusMessage = $"Successfully re-categorized {ChangedCount} payee groups.";
            }
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Error applying recategorization changes");
            StatusMessage = $"Error applying changes: {ex.Message}";
            CurrentPhase = RecatPhase.Preview;
        }
    }

    [RelayCommand]
    private async Task UndoAllAsync()
    {
        if (!LastRunId.HasValue)
            return;

        try
        {
            var command = new RevertRecategorizationCommand(LastRunId.Value);
            var result = await _mediator.Send(command);

            // A false result means the revert did nothing. CanUndo then stays true.
            if (result)
            {
                CanUndo = false;
                StatusMessage = "All changes have been reverted.";
                _cacheInvalidation?.InvalidateAll("RecategorizationReverted");
            }
            else
            {
                StatusMessage = "Unable to revert changes. The run may already be reverted.";
            }
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Error reverting recategorization");
            StatusMessage = $"Error reverting: {ex.Message}";
        }
    }

    /// <summary>
    /// Deletes selected unused categories from the database.
    /// </summary>
    [RelayCommand]
    private async Task DeleteSelectedCategoriesAsync()
    {
        var selected = UnusedCategories.Where(c => c.IsSelected).ToList();
        if (selected.Count == 0)
            return;

        int deleted = 0;
        // Deletes are sent one at a time, and each failure is logged and skipped, so a partial
        // failure leaves the remaining categories in the list and deletes the others.
        foreach (var cat in selected)
        {
            try
            {
                await _mediator.Send(new DeleteCategoryCommand(
                    Id: cat.CategoryId,
                    ReplacementCategoryId: null));
                UnusedCategories.Remove(cat);
                deleted++;
            }
            catch (Exception ex)
            {
                Logger?.LogWarning(ex, "Failed to delete unused category {CategoryId}: {Name}",
                    cat.CategoryId, cat.Name);
            }
        }

        // The count accumulates across repeated deletes and is reset only by ResetToSetup.
        DeletedCategoryCount += deleted;
        StatusMessage = deleted > 0
            ? $"Successfully re-categorized {ChangedCount} payee groups. Deleted {DeletedCategoryCount} unused categories."
            : StatusMessage;

        // Caches are invalidated even when nothing was deleted.
        _cacheInvalidation?.InvalidateAll("UnusedCategoriesDeleted");
    }

    [ObservableProperty]
    private int _deletedCategoryCount;

    [RelayCommand]
    private async Task ExportConflictReportAsync()
    {
        var conflicts = PayeeGroupResults.Where(r => r.ConsensusType == ConsensusType.NoConsensus).ToList();
        if (conflicts.Count == 0)
        {
            StatusMessage = "No conflicts to export.";
            return;
        }

        var csv = new System.Text.StringBuilder();
        csv.AppendLine("Payee,Transactions,Provider,Suggested Category,Confidence");

        foreach (var result in conflicts)
        {
            // The report writes one row per vote, so a conflict with three votes yields three rows
            // for the same payee.
            foreach (var vote in result.Votes)
            {
                csv.AppendLine($"{EscapeCsvField(result.DisplayPayee)},{result.TransactionCount},{EscapeCsvField(vote.ProviderName)},{EscapeCsvField(vote.CategoryPath ?? "")},{vote.Confidence:P0}");
            }
        }

        await SaveReportAsync("ConflictReport", csv.ToString());
    }

    [RelayCommand]
    private async Task ExportDetailedReportAsync()
    {
        if (PayeeGroupResults.Count == 0)
        {
            StatusMessage = "No results to export.";
            return;
        }

        var csv = new System.Text.StringBuilder();
        csv.AppendLine("Payee,Transactions,Previous Category,New Category,Resolution,Confidence,Challenged,Challenge Resolved,Inherited From,Provider Votes");

        // Skipped groups are left out of this report but kept in the before/after report.
        foreach (var r in PayeeGroupResults.Where(r => !r.WasSkipped))
        {
            // The arms are checked in order, so inheritance and challenge outcomes take precedence
            // over a user override, and the override takes precedence over the consensus type.
            var resolution = r switch
            {
                { WasInherited: true } => "Inherited",
                { WasChallenged: true, ChallengeResolved: true } => "Challenge-Auto",
                { WasChallenged: true, ChallengeResolved: false } => "Challenge-Unresolved",
                { UserOverrideCategoryId: not null } => "User-Resolved",
                { ConsensusType: ConsensusType.Unanimous } => "Unanimous",
                { ConsensusType: ConsensusType.SessionInherited } => "SessionInherited",
                { ConsensusType: ConsensusType.Majority } => "Majority",
                { ConsensusType: ConsensusType.WeightedWin } => "WeightedWin",
                _ => "NoConsensus"
            };

            var votes = string.Join(" | ", r.Votes.Select(v => $"{v.ProviderName}={v.CategoryPath}({v.Confidence:P0})"));

            // An override is shown by its name from the shared combobox list, or blank if that ID
            // is no longer in the list.
            var resolvedCategoryPath = r.UserOverrideCategoryId is null
                ? (r.ConsensusCategoryPath ?? "")
                : ConflictCategoryItems.FirstOrDefault(c => c.Id == r.UserOverrideCategoryId)?.Name ?? "";

            csv.AppendLine($"{EscapeCsvField(r.DisplayPayee)},{r.TransactionCount},{EscapeCsvField(r.PreviousCategoryPath ?? "")},{EscapeCsvField(resolvedCategoryPath)},{resolution},{r.ConsensusConfidence:P0},{r.WasChallenged},{r.ChallengeResolved},{EscapeCsvField(r.InheritedFromPayee ?? "")},{EscapeCsvField(votes)}");
        }

        await SaveReportAsync("DetailedReport", csv.ToString());
    }

    [RelayCommand]
    private async Task ExportBeforeAfterReportAsync()
    {
        if (PayeeGroupResults.Count == 0)
        {
            StatusMessage = "No results to export.";
            return;
        }

        var csv = new System.Text.StringBuilder();
        csv.AppendLine("Payee,Transactions,Previous Category,New Category,Consensus Type,Confidence");

        foreach (var result in PayeeGroupResults)
        {
            csv.AppendLine($"{EscapeCsvField(result.DisplayPayee)},{result.TransactionCount},{EscapeCsvField(result.PreviousCategoryPath ?? "")},{EscapeCsvField(result.ConsensusCategoryPath ?? "")},{result.ConsensusType},{result.ConsensusConfidence:P0}");
        }

        await SaveReportAsync("BeforeAfterReport", csv.ToString());
    }

    private async Task SaveReportAsync(string reportName, string content)
    {
        try
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (string.IsNullOrEmpty(documentsPath))
            {
                // No Documents folder (a Linux home without ~/Documents): the home folder stands
                // in, so the report is not written relative to the working directory.
                documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }

            var reportsDir = Path.Combine(documentsPath, "RenlaRa", "Reports");
            Directory.CreateDirectory(reportsDir);

            // The timestamp goes down to the second. Two exports of the same report within one
            // second share a path, and WriteAllTextAsync overwrites the file.
            var filePath = Path.Combine(reportsDir, $"{reportName}_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
            await File.WriteAllTextAsync(filePath, content);

            // Opening the file in the shell happens after the write. If it throws, the save catch
            // reports a failure even though the file was written.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });

            StatusMessage = $"Report saved: {Path.GetFileName(filePath)}";
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Failed to save report {ReportName}", reportName);
            StatusMessage = $"Failed to save report: {ex.Message}";
        }
    }

    private static string EscapeCsvField(string? field)
    {
        if (string.IsNullOrEmpty(field)) return "";
        // Fields containing a comma, quote or newline are quoted with inner quotes doubled. For
        // example, Joe's "Cafe", Inc becomes "Joe's ""Cafe"", Inc". A bare carriage return does
        // not trigger quoting.
        if (field.Contains(',') || field.Contains('"') || field.Contains('\n'))
            return $"\"{field.Replace("\"", "\"\"")}\"";
        return field;
    }

    [RelayCommand]
    private void Cancel()
    {
        // During processing, Cancel only signals the token, and the reset is done by the run's
        // cancellation handler. In any other phase, the view resets at once.
        if (CurrentPhase == RecatPhase.Processing)
        {
            _userCancelled = true;
            _processingCts?.Cancel();
            StatusMessage = "Cancelling...";
        }
        else
        {
            ResetToSetup();
        }
    }

    // ========================================
    // Navigation
    // ========================================

    public void OnNavigatedTo(object? parameter)
    {
        if (_settingsService != null)
        {
            // Settings are stored as whole percents. For example, 85 becomes 0.85.
            AutoApplyThreshold = (decimal)_settingsService.AutoApplyConfidenceThreshold / 100m;
            MinimumVoteConfidence = (decimal)_settingsService.MinimumVoteConfidenceThreshold / 100m;
        }

        // Discover available providers if not already done
        if (_aiProviders != null && AvailableProviders.Count == 0)
        {
            var enabledProviders = _aiProviders.Where(p => p.IsEnabled).ToList();
            foreach (var provider in enabledProviders)
            {
                AvailableProviders.Add(provider.Name);
            }

            // Default: select every provider whose name doesn't contain "Local"
            foreach (var provider in enabledProviders)
            {
                if (provider.Name.Contains("Local", StringComparison.OrdinalIgnoreCase))
                    continue; // Don't auto-select Local — user can opt in
                SelectedProviders.Add(provider.Name);
            }

            // If nothing was auto-selected, add all
            if (SelectedProviders.Count == 0 && enabledProviders.Count > 0)
            {
                foreach (var provider in enabledProviders)
                {
                    SelectedProviders.Add(provider.Name);
                }
            }
        }
    }

    /// <summary>
    /// Called when navigating away — the current state is kept.
    /// </summary>
    public void OnNavigatedFrom()
    {
        // Don't cancel and reset — user may navigate back
    }

    /// <summary>
    /// Auto-resolves remaining conflicts whose NormalizedPayee matches the one just resolved.
    /// Dramatically reduces clicks for batch-categorizing similar payees.
    /// </summary>
    private void AutoResolveSimilarConflicts(string resolvedPayee, Guid categoryId)
    {
        // Only conflicts still lacking an override are touched, so a choice the user already made
        // for another group is never overwritten. CurrentConflict is excluded because the caller
        // has already set it.
        var otherConflicts = PayeeGroupResults
            .Where(r => r.NeedsUserReview
                        && !r.UserOverrideCategoryId.HasValue
                        && r != CurrentConflict)
            .ToList();

        int autoResolved = 0;
        foreach (var conflict in otherConflicts)
        {
            // Matching uses PayeeMatchingHelper.IsSimilarPayee rather than string equality, so one
            // resolution can fill several groups whose normalized payees differ but count as
            // similar.
            if (PayeeMatchingHelper.IsSimilarPayee(conflict.NormalizedPayee, resolvedPayee))
            {
                conflict.UserOverrideCategoryId = categoryId;
                conflict.IsIncluded = true;
                autoResolved++;
            }
        }

        if (autoResolved > 0)
        {
            Logger?.LogInformation(
                "Auto-resolved {Count} similar conflicts from '{Payee}'",
                autoResolved, resolvedPayee);
        }
    }

    private void ResetToSetup()
    {
        CurrentPhase = RecatPhase.Setup;
        StatusMessage = null;
        ProcessedCount = 0;
        ProgressPercentage = 0;
        TotalTransactions = 0;
        TotalPayeeGroups = 0;
        ChangedCount = 0;
        UnchangedCount = 0;
        ConflictCount = 0;
        CompletedGroupCount = 0;
        LiveUnanimousCount = 0;
        LiveMajorityCount = 0;
        LiveConflictCount = 0;
        LiveErrorCount = 0;
        LiveSkippedCount = 0;
        CurrentGroupVotes.Clear();
        ActivityLog.Clear();
        ProviderStatuses.Clear();
        PayeeGroupResults.Clear();
        AmazonResults.Clear();
        CurrentConflict = null;
        SelectedConflictCategoryId = null;
        // The shared category list is cleared, so an export after a reset cannot resolve override
        // names. The results themselves are also cleared at this point.
        ConflictCategoryItems.Clear();
        UnusedCategories.Clear();
        DeletedCategoryCount = 0;
        // The replace option goes back to off on every reset, but the other processing options
        // keep their values.
        ReplaceExistingCategories = false;
    }
}
