using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Amazon.Commands;
using RenlaRa.Application.Amazon.Queries;
using RenlaRa.Application.AI;
using RenlaRa.Application.Banking;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class CategorizationAssistantViewModel : ViewModelBase
{
    // _amazonSplitsGenerated, _amazonAutoMatchedCount, _amazonUnmatchedCount, _amazonStaleWarningMessage, _hasApplyErrors, _isSplitTypeBusiness, _isTransactionTypeBusiness, _isCategoringSplits, _currentSplitIndex, _selectedSplitCategoryId, _canGoBack, _pendingTransfers, _confirmedTransferCount, _rejectedTransferCount, _selectedTransfer, _isDetectingTransfers, _transferDetectionMessage: built from CategorizationAssistantViewModel.cs and .StateAndSplits.cs

    /// <summary>
    /// This rebuilds the pending list from the full list whenever the filter changes. With the
    /// filter off, only items that need categorization are kept. An empty result disables Start.
    /// </summary>
    partial void OnIncludeAlreadyCategorizedChanged(bool value)
    {
        // Repopulate pending transactions based on new filter
        _pendingTransactions.Clear();

        if (value)
        {
            _pendingTransactions.AddRange(_allPendingTransactions);
        }
        else
        {
            // Only show transactions needing categorization (no category assigned, or Transfer category)
            _pendingTransactions.AddRange(_allPendingTransactions
                .Where(NeedsCategorization));
        }

        TotalTransactions = _pendingTransactions.Count;
        CanStart = TotalTransactions > 0;
    }

    /// <summary>
    /// Changing the usage filter reloads the category list, and CategoryPaths is notified so bound
    /// pickers refresh.
    /// </summary>
    partial void OnCategoryUsageFilterChanged(string value)
    {
        LoadCategoryItemsAsync();
        OnPropertyChanged(nameof(CategoryPaths));
    }

    // LetAIDecideAsync, UseAIForRemainingAsync, Close: built from CategorizationAssistantViewModel.cs and .AIForRemaining.cs

    // SelectAmazonMatchAsync, AcceptAmazonMatchAsync: built from CategorizationAssistantViewModel.Amazon.cs

    // SuggestCategoryForSplitItemAsync: not built - it belongs to another version of this view model (SuggestCategorizationCommand, CredentialProvider and a SplitPreviewItemViewModel with Merchant/ShippedAmount/AiSuggestion are not in the source) and nothing calls it; split items get their suggestion from AutoCategorizeSplitAsync (CategorizationAssistantViewModel.Amazon.cs)

    // AutoCategorizeSplitAsync: built from CategorizationAssistantViewModel.Amazon.cs

    // AcceptSplitCategoryAsync, GoBackInSplits, GoBack, CategorizeAmazonSplitsAsync, SkipAmazonMatching, AutoCreateSplitsAsync, OpenAmazonImportAsync, SearchAmazonOrdersAsync: built from CategorizationAssistantViewModel.StateAndSplits.cs
}
