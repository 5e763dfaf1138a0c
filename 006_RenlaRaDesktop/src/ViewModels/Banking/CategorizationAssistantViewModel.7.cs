/*
 * Holds the bindable state of the categorization assistant: run-control flags, AI progress
 * counters, scan options, progress across accounts, and the state for matching Amazon orders. The
 * CommunityToolkit source generator turns each private field marked ObservableProperty into a
 * public property that raises change notifications. NotifyPropertyChangedFor also raises
 * notifications for the named computed properties whenever their source field changes, so bindings
 * on those properties refresh.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands.DismissPayeeAlert;
using RenlaRa.Application.Banking.Commands.ReviewPayeeAlert;
using RenlaRa.Application.Banking.Commands.UpdateTransactionCategory;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Models;
using Avalonia.Controls;
using Avalonia.Threading;
using RenlaRa.Desktop.Services.DataGrid;
using RenlaRa.Application.Banking.Commands.UpdateTransactionPayee;
using RenlaRa.Desktop.Contracts;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class CategorizationAssistantViewModel : ViewModelBase
{
    /// <summary>
    /// Only starting is enabled at first, because stopping and applying begin as false.
    /// </summary>
    [ObservableProperty]
    private bool _canStart = true;

    [ObservableProperty]
    private bool _canStop;

    [ObservableProperty]
    private bool _canApply;

    [ObservableProperty]
    private bool _isProcessing;

    [ObservableProperty]
    private string _aiProviderName = "Local AI";

    [ObservableProperty]
    private string _activeAIProviders = "0 Active";

    /// <summary>
    /// AIProgressPercentage is notified when either the processed count or the total count changes,
    /// so the percentage stays current while both are updated.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AIProgressPercentage))]
    private int _aiProcessedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AIProgressPercentage))]
    private int _aiTotalCount = 0;

    /// <summary>
    /// Starts as "Thinking..." rather than null, so HasAISuggestion begins from a non-null value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAISuggestion))]
    private string? _currentAISuggestion = "Thinking...";

    /// <summary>
    /// ShowStandardCategorization is notified from this field and from _showAmazonMatchUI, so it
    /// refreshes when either one changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowStandardCategorization))]
    private bool _isRunningAIForRemaining;

    [ObservableProperty]
    private bool _isPausedForSimilarMatch;

    [ObservableProperty]
    private IReadOnlyList<SimilarPayeeMatch>? _currentSimilarMatches;

    [ObservableProperty]
    private bool _includeAllAccounts = false;

    [ObservableProperty]
    private bool _pauseOnSimilarMatches = true;

    [ObservableProperty]
    private bool _includeAlreadyCategorized = false;

    [ObservableProperty]
    private string _categoryUsageFilter = "All";

    [ObservableProperty]
    private bool _useResearchAndCloudFallback = false;

    [ObservableProperty]
    private string? _currentAccountName;

    [ObservableProperty]
    private int _accountsProcessed;

    /// <summary>
    /// HasMultipleAccounts is notified only from this total, not from _accountsProcessed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMultipleAccounts))]
    private int _totalAccountsToProcess;

    // Amazon Order Matching Properties
    [ObservableProperty]
    private bool _matchAmazonOrders;

    [ObservableProperty]
    private bool _isCurrentTransactionAmazon;

    [ObservableProperty]
    private bool _hasAmazonDataForDate;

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
    /// Starts as an empty collection rather than null; replacing the whole collection notifies
    /// through the property, while adding or removing items notifies through the collection itself.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<AmazonMatchCandidateViewModel> _amazonMatchCandidates = new();

    /// <summary>
    /// Changing the selected match refreshes both ShowSplitPreview and CanApplySelection.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSplitPreview))]
    [NotifyPropertyChangedFor(nameof(CanApplySelection))]
    private AmazonMatchCandidateViewModel? _selectedAmazonMatch;

    [ObservableProperty]
    private ObservableCollection<SplitPreviewItemViewModel> _splitPreviewItems = new();

    [ObservableProperty]
    private int _amazonMatchesCreated;
}
