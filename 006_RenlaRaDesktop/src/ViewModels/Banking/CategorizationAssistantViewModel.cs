/*
 * Holds the bindable state of a step-by-step assistant that categorizes bank transactions in
 * phases: the current phase, running counters, the transaction awaiting a decision, Amazon-match
 * and split state, and transfer-review selections. CommunityToolkit source generators turn each
 * [ObservableProperty] field into a public property. Each [NotifyPropertyChangedFor] attribute
 * makes a read-only derived property, such as a phase flag, a percentage or an enable flag, raise
 * its own change notification whenever its source field changes. The readonly service fields can
 * only be assigned during construction and are then shared by the class's methods. The one command
 * shown forwards to a shared routine that categorizes the current transaction and shows any
 * errors.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Amazon.Coordinators;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Banking.Coordinators;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Transactions.Coordinators;
using RenlaRa.Application.Transactions.DTOs;
using System.Diagnostics;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for the Categorization Assistant - guides users through bulk transaction
/// categorization step-by-step with pattern discovery.
/// </summary>
public partial class CategorizationAssistantViewModel : ViewModelBase
{
    // Categorization tracking
    [ObservableProperty]
    private bool _isCategorizingAmazonSplits;

    /// <summary>
    /// Pairs each decision item with its suggestion. Together with _batchResultIndex it acts as a
    /// cursor over one batch of results, so the index only has meaning while this list is non-null.
    /// </summary>
    private List<(DecisionItem, TransactionSuggestion)>? _batchResults;
    private int _batchResultIndex;

    private readonly IMediator _mediator;
    private readonly ITransactionProcessorService _processorService;
    private readonly IAICategorizationService _aiService;
    private readonly IAmazonOrderMatchingService _amazonMatchingService;
    private readonly ICategorizationBatchCoordinator _batchCoordinator;
    private readonly IAmazonMatchingCoordinator _amazonCoordinator;
    private readonly ISplitTransactionCoordinator _splitCoordinator;
    private readonly ICategorizationCache _categorizationCache;
    private readonly IChatAISettingsProvider _aiSettingsProvider;
    private readonly Desktop.Services.ICacheInvalidationService _cacheInvalidationService;
    private readonly ILogger<CategorizationAssistantViewModel> _logger;
    /// <summary>
    /// Null until a cancellation source has been created for a run.
    /// </summary>
    private CancellationTokenSource? _cts;

    #region Observable Properties

    /// <summary>
    /// Starts at Intro. Each attribute below re-raises one IsIn*Phase flag so XAML visibility
    /// bindings follow the phase. A new phase flag needs its own attribute here, or its binding
    /// will not refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsInIntroPhase))]
    [NotifyPropertyChangedFor(nameof(IsInAutoProcessingPhase))]
    [NotifyPropertyChangedFor(nameof(IsInTransferDetectionPhase))]
    [NotifyPropertyChangedFor(nameof(IsInTransferReviewPhase))]
    [NotifyPropertyChangedFor(nameof(IsInDecisionPhase))]
    [NotifyPropertyChangedFor(nameof(IsInAIProcessingPhase))]
    [NotifyPropertyChangedFor(nameof(IsInSummaryPhase))]
    private AssistantPhase _currentPhase = AssistantPhase.Intro;

    [ObservableProperty]
    private int _totalTransactions;

    [ObservableProperty]
    private int _processedCount;

    [ObservableProperty]
    private int _ruleMatchedCount;

    [ObservableProperty]
    private int _historyMatchedCount;

    [ObservableProperty]
    private int _userDecisionCount;

    /// <summary>
    /// Re-raises HasAIRequests, so the AI-request indicator appears as soon as the count moves
    /// above zero.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAIRequests))]
    private int _aiRequestedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSkipped))]
    private int _skippedCount;

    /// <summary>
    /// Shows "0s" until the categorization timer writes the first elapsed value.
    /// </summary>
    [ObservableProperty]
    private string _categorizationElapsedText = "0s";

    /// <summary>
    /// Shows "Calculating..." until an estimate has been computed.
    /// </summary>
    [ObservableProperty]
    private string _categorizationEstimatedText = "Calculating...";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPatternsSaved))]
    private int _patternsSavedCount;

    [ObservableProperty]
    private int _decisionQueuePosition;

    [ObservableProperty]
    private int _decisionQueueTotal;

    [ObservableProperty]
    private TransactionDto? _currentTransaction;

    /// <summary>
    /// Choosing a similar-payee option or a category directly can both enable Apply, so both fields
    /// notify HasCategorySelected and CanApplySelection.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCategorySelected))]
    [NotifyPropertyChangedFor(nameof(CanApplySelection))]
    private SimilarPayeeOption? _selectedOption;

    /// <summary>
    /// The second way to satisfy HasCategorySelected. It is kept separate from SelectedOption so
    /// either one alone is enough.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCategorySelected))]
    [NotifyPropertyChangedFor(nameof(CanApplySelection))]
    private Guid? _selectedCategoryId;

    [ObservableProperty]
    private bool _rememberChoice;

    [ObservableProperty]
    private bool _isAIProcessingCurrent;

    [ObservableProperty]
    private string? _aiErrorMessage;

    [ObservableProperty]
    private bool _canStart;

    [ObservableProperty]
    private bool _canStop;

    [ObservableProperty]
    private bool _canApply;

    // AI Processing Phase properties
    [ObservableProperty]
    private bool _isProcessing;

    /// <summary>
    /// Both AI counters notify AIProgressPercentage, so the bar recomputes when either the
    /// numerator or the denominator changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AIProgressPercentage))]
    private int _aiProcessedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AIProgressPercentage))]
    private int _aiTotalCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAISuggestion))]
    private string? _currentAISuggestion;

    /// <summary>
    /// Re-raises ShowStandardCategorization, whose visibility depends on whether the AI pass over
    /// the remaining items is running.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowStandardCategorization))]
    private bool _isRunningAIForRemaining;

    // Similar Payee Review properties
    [ObservableProperty]
    private bool _isPausedForSimilarMatch;

    [ObservableProperty]
    private IReadOnlyList<SimilarPayeeMatch>? _currentSimilarMatches;

    // Cross-Account Settings
    [ObservableProperty]
    private bool _includeAllAccounts;

    [ObservableProperty]
    private bool _includeAlreadyCategorized;

    [ObservableProperty]
    private string? _currentAccountName;

    [ObservableProperty]
    private int _accountsProcessed;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMultipleAccounts))]
    private int _totalAccountsToProcess;

    // Amazon Matching Properties
    [ObservableProperty]
    private bool _isCurrentTransactionAmazon;

    [ObservableProperty]
    private bool _hasAmazonDataForDate;

    /// <summary>
    /// Notifies CanApplySelection because, while the Amazon match UI is shown, a selected match
    /// alone can enable Apply.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowStandardCategorization))]
    [NotifyPropertyChangedFor(nameof(CanApplySelection))]
    private bool _showAmazonMatchUI;

    [ObservableProperty]
    private bool _showAmazonImportPrompt;

    [ObservableProperty]
    private bool _showNoAmazonMatchesFound;

    [ObservableProperty]
    private bool _isAmazonTransaction;

    /// <summary>
    /// Selecting or clearing a match also toggles the split preview and can enable or disable
    /// Apply.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSplitPreview))]
    [NotifyPropertyChangedFor(nameof(CanApplySelection))]
    private AmazonMatchCandidateViewModel? _selectedAmazonMatch;

    [ObservableProperty]
    private int _amazonMatchesCreated;

    [ObservableProperty]
    private int _amazonSplitsGenerated;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAmazonAutoMatches))]
    private int _amazonAutoMatchedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAmazonUnmatched))]
    private int _amazonUnmatchedCount;

    // Stale Data Warning
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAmazonStaleWarning))]
    private string? _amazonStaleWarningMessage;

    [ObservableProperty]
    private bool _hasApplyErrors;

    // Split Type Selection Properties
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSplitTypePersonal))]
    private bool _isSplitTypeBusiness;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTransactionTypePersonal))]
    private bool _isTransactionTypeBusiness;

    // Split Categorization Flow Properties
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSplitCategorizationUI))]
    [NotifyPropertyChangedFor(nameof(CanGoBackInSplits))]
    private bool _isCategoringSplits;

    /// <summary>
    /// CurrentSplitItem, the split number and count, back-navigation and the last-split flag are
    /// all derived from this index, so all five are notified when it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentSplitItem))]
    [NotifyPropertyChangedFor(nameof(CurrentSplitNumber))]
    [NotifyPropertyChangedFor(nameof(TotalSplitCount))]
    [NotifyPropertyChangedFor(nameof(CanGoBackInSplits))]
    [NotifyPropertyChangedFor(nameof(IsLastSplit))]
    private int _currentSplitIndex;

    [ObservableProperty]
    private Guid? _selectedSplitCategoryId;

    [ObservableProperty]
    private bool _canGoBack;

    private const int MaxActivityLogEntries = 100;

    // Estimated time tracking
    private Stopwatch? _categorizationStopwatch;
    /// <summary>
    /// A DispatcherTimer raises its ticks on the UI thread, so its handler can update bound text
    /// such as CategorizationElapsedText without marshalling.
    /// </summary>
    private Avalonia.Threading.DispatcherTimer? _categorizationTimer;
    private int _categorizationTimerTotalCount;

    // Transfer Detection Phase
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasConfirmedTransfers))]
    private int _confirmedTransferCount;

    [ObservableProperty]
    private int _rejectedTransferCount;

    [ObservableProperty]
    private TransferLinkViewModel? _selectedTransfer;

    [ObservableProperty]
    private bool _isDetectingTransfers;

    // Undo State
    private TransferLinkViewModel? _lastConfirmedTransfer;
    /// <summary>
    /// Together with _lastConfirmedTransfer, holds the most recent transfer decision of each kind
    /// for undo. Each field keeps only one entry, not a history.
    /// </summary>
    private TransferLinkViewModel? _lastRejectedTransfer;

    #endregion

    #region Computed Properties for XAML

    /// <summary>
    /// Transactions categorized without user input. For example, 10 rule matches plus 5 history
    /// matches gives 15.
    /// </summary>
    public int TotalAutoMatched => RuleMatchedCount + HistoryMatchedCount;
    /// <summary>
    /// Adds manual decisions to the automatic total. Continuing the example, 15 plus 3 decisions
    /// gives 18.
    /// </summary>
    public int TotalCategorized => TotalAutoMatched + UserDecisionCount;

    /// <summary>
    /// Reads the decision queue's count on each access; no change notification is declared for this
    /// property here.
    /// </summary>
    public bool HasDecisionsRemaining => _decisionQueue.Count > 0;

    /// <summary>
    /// The cast to double comes before the division, so integer division does not truncate the
    /// result to 0. For example, 25 of 200 gives 12.5. A zero total returns 0 rather than dividing
    /// by zero.
    /// </summary>
    public double ProgressPercentage =>
        TotalTransactions > 0 ? (double)ProcessedCount / TotalTransactions * 100 : 0;

    /// <summary>
    /// Same guard as ProgressPercentage. For example, 3 of 8 AI items gives 37.5, and an
    /// AiTotalCount of 0 gives 0.
    /// </summary>
    public double AIProgressPercentage =>
        AiTotalCount > 0 ? (double)AiProcessedCount / AiTotalCount * 100 : 0;

    public bool HasAISuggestion => !string.IsNullOrEmpty(CurrentAISuggestion);

    public bool IsInIntroPhase => CurrentPhase == AssistantPhase.Intro;
    public bool IsInAutoProcessingPhase => CurrentPhase == AssistantPhase.AutoProcessing;
    public bool IsInTransferDetectionPhase => CurrentPhase == AssistantPhase.TransferDetection;
    public bool IsInTransferReviewPhase => CurrentPhase == AssistantPhase.TransferReview;
    public bool IsInDecisionPhase => CurrentPhase == AssistantPhase.Decisions;
    public bool IsInAIProcessingPhase => CurrentPhase == AssistantPhase.AIProcessing;
    public bool IsInSummaryPhase => CurrentPhase == AssistantPhase.Summary;

    /// <summary>
    /// These three flags are driven by the NotifyPropertyChangedFor attributes on their counters,
    /// so they switch whenever a count crosses zero.
    /// </summary>
    public bool HasAIRequests => AiRequestedCount > 0;
    public bool HasSkipped => SkippedCount > 0;
    public bool HasPatternsSaved => PatternsSavedCount > 0;

    /// <summary>
    /// Returns true if the user has made any category selection (category or subcategory).
    /// </summary>
    public bool HasCategorySelected =>
        (SelectedCategoryId.HasValue) ||
        (SelectedOption?.CategoryId != null);

    /// <summary>
    /// Returns true if OK/Apply button should be enabled.
    /// User must select a category before applying.
    /// </summary>
    public bool CanApplySelection =>
        HasCategorySelected ||
        (ShowAmazonMatchUI && SelectedAmazonMatch != null);

    /// <summary>
    /// Returns true if cross-account mode will process multiple accounts.
    /// </summary>
    public bool HasMultipleAccounts => IncludeAllAccounts && TotalAccountsToProcess > 0;

    #endregion

    #region Amazon Match Commands

    /// <summary>
    /// Lets the AI categorize the current transaction when the user clicks "Let AI Decide".
    /// </summary>
    [RelayCommand]
    private async Task LetAIDecideAsync()
    {
        // With no transaction selected there is nothing to categorize, so the method returns
        // before logging or calling the AI.
        if (CurrentTransaction == null) return;

        // Logs the payee display name as a structured property before the AI call, so the request
        // is recorded even if categorization then fails.
        _logger.LogInformation("Let AI Decide requested for '{Payee}'", CurrentTransaction.PayeeDisplayName);
        // The user asked for this item explicitly, so a failed categorization is shown.
        await CategorizeCurrentTransactionAsync(showErrors: true);
    }

    #endregion
}
