/*
 * Holds the Banking Center page's injected services and its bindable state: filters, per-status
 * counts, dialog flags, categorization progress text and the info banner. It also defines a
 * command that suggests a category for one pending transaction row. That command asks the
 * transaction processor when one is injected. Otherwise it sends a GetAISuggestionQuery through
 * the mediator. Either way it writes the result onto the row and reports it through InfoMessage,
 * and it keeps the row's IsCategorizingAI flag set while the request runs so that repeated clicks
 * do nothing.
 */
using System.ComponentModel;
using System.Diagnostics;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using LiveChartsCore;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Coordinators;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.AI.Commands;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Queries;
using RenlaRa.Application.Accounts.Commands;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.Coordinators;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Transactions.Coordinators;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.BankSync;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Domain.Entities;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// ViewModel for the Banking Center page.
/// </summary>
public partial class BankingCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    /// <summary>
    /// SuggestCategoryAsync uses the mediator only when no transaction processor was injected.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly IBankSyncService _bankSyncService;
    private readonly IBankConnectionFactory _bankConnectionFactory;
    private readonly IScopedMediator? _scopedMediator;
    private readonly ISimpleFinSyncService _simpleFinSyncService;
    /// <summary>
    /// Services declared nullable may be absent, so code that uses them has to check for null
    /// first, as SuggestCategoryAsync does with this processor before choosing its path.
    /// </summary>
    private readonly ITransactionProcessorService? _transactionProcessor;
    private readonly IAICategorizationService? _aiCategorizationService;
    private readonly IAmazonOrderMatchingService? _amazonMatchingService;
    private readonly IDesktopSettingsService? _settingsService;
    private readonly IUserPreferencesService? _userPreferencesService;
    private readonly IApiKeyEncryptionService? _encryptionService;
    private readonly ILogger<BankingCenterViewModel>? _logger;
    private readonly ILoggerFactory? _loggerFactory;
    private readonly ICategorizationBatchCoordinator? _batchCoordinator;
    private readonly IAmazonMatchingCoordinator? _amazonCoordinator;
    private readonly ISplitTransactionCoordinator? _splitCoordinator;
    private readonly IAccountCardManager? _accountCardManager;
    private readonly IPendingTransactionListCoordinator? _pendingListCoordinator;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private readonly ICategorizationCache? _categorizationCache;
    private readonly IChatAISettingsProvider? _aiSettingsProvider;
    private readonly IAIStatusManager? _aiStatusManager;
    private readonly IChatAIService? _chatAIService;
    private readonly INotificationService? _notificationService;
    private readonly RenlaRa.Desktop.Services.Export.ITransactionExportService? _exportService;

    private bool _needsReload = false;
    private bool _dateRangeInitialized = false;
    private bool _isUpdatingFilters = false;
    private System.Timers.Timer? _searchDebounceTimer;
    /// <summary>
    /// The result tuple carries a count of new items, a count of skipped items and a cancellation
    /// flag, and code awaiting its Task resumes only once the source is completed.
    /// </summary>
    private TaskCompletionSource<(int totalNew, int totalSkipped, bool wasCancelled)>? _syncDialogCloseTcs;

    #region Observable Properties

    [ObservableProperty]
    private BankAccountCardViewModel? _selectedAccount;

    [ObservableProperty]
    private PendingTransactionRowViewModel? _selectedTransaction;

    [ObservableProperty]
    private bool _showForReview = true;

    [ObservableProperty]
    private bool _showMatched = true;

    [ObservableProperty]
    private bool _showPartialMatch = true;

    /// <summary>
    /// Toggling this also raises change notifications for IsExcludedView and ShowNormalActions, so
    /// bindings to those computed properties refresh along with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsExcludedView))]
    [NotifyPropertyChangedFor(nameof(ShowNormalActions))]
    private bool _showExcluded = false;

    [ObservableProperty]
    private bool _showSplitsOnly = false;

    [ObservableProperty]
    private bool _showSplits = false;

    [ObservableProperty]
    private bool _showUncategorizedOnly = false;

    /// <summary>
    /// Raising NotInCategoryReviewMode and ShowNormalActions here keeps action visibility in step
    /// whenever review mode is switched.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NotInCategoryReviewMode))]
    [NotifyPropertyChangedFor(nameof(ShowNormalActions))]
    private bool _categoryReviewMode = false;

    [ObservableProperty]
    private bool _sortAscending = false; // Default: newest first (descending)

    [ObservableProperty]
    private bool _allowSorting = false; // Default: disabled (imported order)

    /// <summary>
    /// Each change re-notifies all three visibility properties, so the view swaps between large
    /// cards, compact cards and the dropdown list.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowLargeCards))]
    [NotifyPropertyChangedFor(nameof(ShowCompactCards))]
    [NotifyPropertyChangedFor(nameof(ShowDropdownList))]
    private AccountCardDisplayMode _accountCardDisplayMode = AccountCardDisplayMode.LargeCards;

    [ObservableProperty]
    private int _filteredRecordCount;

    [ObservableProperty]
    private decimal _filteredDebitsTotal;

    [ObservableProperty]
    private decimal _filteredCreditsTotal;

    [ObservableProperty]
    private RenlaRa.Desktop.ViewModels.Common.DateRangePresetItem? _selectedDateRangePreset;

    [ObservableProperty]
    private DateTime? _customStartDate;

    [ObservableProperty]
    private DateTime? _customEndDate;

    /// <summary>
    /// Both hide flags notify the same four account-visibility properties, so hiding accounts can
    /// flip between the empty state and the account list.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccounts))]
    [NotifyPropertyChangedFor(nameof(HasMultipleAccounts))]
    [NotifyPropertyChangedFor(nameof(ShowNoAccountsState))]
    [NotifyPropertyChangedFor(nameof(CanShowQboMigration))]
    private bool _hideZeroBalanceAccounts;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccounts))]
    [NotifyPropertyChangedFor(nameof(HasMultipleAccounts))]
    [NotifyPropertyChangedFor(nameof(ShowNoAccountsState))]
    [NotifyPropertyChangedFor(nameof(CanShowQboMigration))]
    private bool _hideAccountsWithNoTransactions;

    [ObservableProperty]
    private int _selectedCount;

    [ObservableProperty]
    private bool _selectAll;

    [ObservableProperty]
    private bool _canCombineIntoDeposit;

    [ObservableProperty]
    private int _allCount;

    [ObservableProperty]
    private int _forReviewCount;

    [ObservableProperty]
    private int _matchedCount;

    [ObservableProperty]
    private int _partialMatchCount;

    [ObservableProperty]
    private int _excludedCount;

    [ObservableProperty]
    private int _splitCount;

    [ObservableProperty]
    private bool _isEnriching;

    private CancellationTokenSource? _enrichCts;
    private Task? _enrichmentTask;

    [ObservableProperty]
    private bool _isRulesDialogOpen;

    [ObservableProperty]
    private RulesManagerViewModel? _rulesDialogViewModel;

    /// <summary>
    /// True if any bank-synced transactions exist (regardless of review status).
    /// Used to determine if the QBO Migration button should be visible.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanShowQboMigration))]
    private bool _hasBankSyncedTransactions;

    [ObservableProperty]
    private bool _isBankSetupOpen;

    [ObservableProperty]
    private BankSetupWizardViewModel? _bankSetupWizard;

    [ObservableProperty]
    private bool _isImportDialogOpen;

    /// <summary>
    /// Setting this also raises HasInfoMessage. SuggestCategoryAsync reports every outcome except
    /// exceptions through this property.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasInfoMessage))]
    private string? _infoMessage;

    /// <summary>
    /// CanFixAllUncategorized is re-notified whenever a bulk run starts or stops.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanFixAllUncategorized))]
    private bool _isCategorizingAll;

    [ObservableProperty]
    private string _categorizationProgressText = "Starting...";

    [ObservableProperty]
    private string _categorizationElapsedText = "00:00";

    [ObservableProperty]
    private string _categorizationEstimatedText = "";

    private Stopwatch? _categorizationStopwatch;
    private DispatcherTimer? _categorizationTimer;
    private int _categorizationTotalCount;
    private int _categorizationProcessedCount;

    [ObservableProperty]
    private bool _isOpeningAssistant;

    [ObservableProperty]
    private bool _isAIAvailable;

    [ObservableProperty]
    private bool _isUpdating;

    /// <summary>
    /// This and every other dialog flag below notify IsAnyDialogOpen, so that aggregate updates
    /// whenever any single dialog opens or closes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isTagsDialogOpen;

    [ObservableProperty]
    private TagsEditorViewModel? _tagsEditorViewModel;
    private PendingTransactionRowViewModel? _transactionForTagsEdit;

    // Split Editor Dialog
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isSplitEditorDialogOpen;

    [ObservableProperty]
    private BankingSplitEditorViewModel? _splitEditorViewModel;

    // SimpleFIN Account Mapping Dialog
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isSimpleFinMappingDialogOpen;

    [ObservableProperty]
    private SimpleFinAccountMappingDialogViewModel? _simpleFinAccountMappingDialog;

    // Sync Progress Dialog
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isSyncProgressDialogOpen;

    [ObservableProperty]
    private SyncProgressDialogViewModel? _syncProgressDialog;

    // Duplicate Review Dialog
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isDuplicateReviewDialogOpen;

    [ObservableProperty]
    private DuplicateReviewDialogViewModel? _duplicateReviewDialog;

    /// <summary>
    /// Null means no reconciliation to return to. Any change also re-notifies
    /// ShowReturnToReconciliationBanner.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowReturnToReconciliationBanner))]
    private Guid? _returnToReconciliationAccountId;
    // _pendingAccountSelection: built from BankingCenterViewModel.Lifecycle.cs

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyDialogOpen))]
    private bool _isTransactionEditorDialogOpen;

    [ObservableProperty]
    private TransactionEditorViewModel? _transactionEditorViewModel;
    private PendingTransactionRowViewModel? _transactionForEdit;

    private CancellationTokenSource? _infoDismissTimer;

    #endregion

    /// <summary>
    /// Requests a category suggestion for a single transaction, using the
    /// transaction processor when available and the AI query otherwise.
    /// </summary>
    [RelayCommand]
    private async Task SuggestCategoryAsync(PendingTransactionRowViewModel transaction)
    {
        // Re-entry guard: a second invocation on a row that is still waiting for a suggestion
        // returns at once without sending another request.
        if (transaction.IsCategorizingAI)
            return;

        // The flag is set before the try so the finally block always clears it, including when a
        // request throws.
        transaction.IsCategorizingAI = true;
        try
        {
            if (_transactionProcessor != null)
            {
                var pendingDto = CreatePendingTransactionDto(transaction);
                // Passing default as the token means this request cannot be cancelled from here.
                var suggestion = await _transactionProcessor.GetSuggestionAsync(pendingDto, default);

                // A suggestion counts only if it has a category and a positive confidence. A
                // missing category or a confidence of zero goes to the else branch.
                if (suggestion.SuggestedCategoryId.HasValue && suggestion.Confidence > 0)
                {
                    transaction.ApplySuggestion(suggestion);

                    // The source label is the enum name unless a rule matched. A matched rule
                    // named Groceries, for example, produces "Rule: Groceries".
                    var source = suggestion.Source.ToString();
                    if (!string.IsNullOrEmpty(suggestion.MatchedRuleName))
                        source = "Rule: " + suggestion.MatchedRuleName;

                    InfoMessage = $"Suggested: {suggestion.SuggestedCategoryPath} ({transaction.SuggestionConfidencePercent}% via {source})";

                    // The threshold is strict: 0.42 appends the warning and flags the row for
                    // manual review, while exactly 0.5 does not.
                    if (suggestion.Confidence < 0.5m)
                    {
                        InfoMessage += " - Please verify";
                        transaction.RequiresManualReview = true;
                    }
                }
                else
                {
                    // With no usable suggestion, the processor's reasoning is shown if present and
                    // the row is always flagged for manual review.
                    InfoMessage = suggestion.Reasoning ?? "No category suggestion available.";
                    transaction.RequiresManualReview = true;
                }
                // Returning here keeps the AI query from also being sent. The finally block still
                // resets IsCategorizingAI.
                return;
            }

            // The payee falls back to the raw description, and the edited description falls back
            // to the original. The account id is null when no account card is selected, and the
            // last argument is always null.
            var query = new GetAISuggestionQuery(
                transaction.PayeeName ?? transaction.Description,
                transaction.Amount,
                transaction.Date,
                transaction.EditableDescription ?? transaction.Description,
                SelectedAccount?.AccountId,
                null);
            var aiSuggestion = await _mediator.Send(query, default);

            // This path sets the row's fields one by one instead of calling ApplySuggestion, and
            // marks the source as AI.
            if (aiSuggestion.SuggestedCategoryId.HasValue && aiSuggestion.Confidence > 0)
            {
                transaction.SelectedCategoryId = aiSuggestion.SuggestedCategoryId;
                transaction.SelectedCategoryPath = FormatCategoryPath(aiSuggestion.SuggestedCategoryFullPath);
                transaction.CategorySource = "AI";
                // The cast truncates rather than rounds, so a confidence of 0.876 becomes 87.6 and
                // then 87 percent.
                transaction.SuggestionConfidencePercent = (int)(aiSuggestion.Confidence * 100);

                InfoMessage = $"AI suggested: {aiSuggestion.SuggestedCategoryFullPath} ({transaction.SuggestionConfidencePercent}% confidence via {aiSuggestion.ProviderName})";

                // Low confidence here only extends the message. Unlike the processor path, this
                // path never sets RequiresManualReview.
                if (aiSuggestion.Confidence < 0.5m)
                {
                    InfoMessage += " - Please verify this suggestion";
                }
            }
            else
            {
                // The row is left unchanged when the AI returns no category or zero confidence.
                // Only the message is updated.
                InfoMessage = aiSuggestion.Reasoning ?? "No AI suggestion available for this transaction.";
            }
        }
        catch (Exception ex)
        {
            // Failures from either path end up here, are prefixed and passed to SetError, and the
            // row keeps whatever it had before the failing call.
            SetError("Category suggestion failed: " + ex.Message);
        }
        finally
        {
            // Clearing the flag re-enables suggestions for this row whether the request succeeded,
            // found nothing or threw.
            transaction.IsCategorizingAI = false;
        }
    }
}
