using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Tags.DTOs;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Banking;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Desktop.Views.Banking;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel
{
    /// <summary>
    /// Creates a PendingTransactionDto from a PendingTransactionRowViewModel.
    /// </summary>
    private PendingTransactionDto CreatePendingTransactionDto(PendingTransactionRowViewModel vm)
    {
        return new PendingTransactionDto
        {
            Id = vm.Id,
            AccountId = SelectedAccount?.AccountId ?? Guid.Empty,
            Date = vm.Date.ToDateTime(TimeOnly.MinValue),
            Amount = vm.Amount,
            PayeeName = vm.PayeeName ?? vm.Description,
            MerchantName = vm.EditableDescription ?? vm.Description,
            Status = vm.Status.ToString(),
            AssignedCategoryId = vm.SelectedCategoryId,
            AssignedCategoryName = vm.SelectedCategoryPath,
            IsAmazonTransaction = vm.IsAmazonTransaction,
            HasAmazonOrderMatch = vm.HasAmazonOrderMatch,
            AmazonOrderNumber = vm.AmazonOrderNumber,
            IsAmazonSubscription = vm.IsAmazonSubscription,
            AmazonSubscriptionType = vm.AmazonSubscriptionType,
            AmazonSuggestedCategoryName = vm.AmazonSuggestedCategoryName,
            IsTransfer = vm.IsTransfer,
            TransferAccountId = vm.TransferAccountId,
            TransferAccountName = vm.TransferAccountName,
            Splits = vm.Splits.Select(s => new Application.Banking.DTOs.TransactionSplitDto
            {
                CategoryId = s.CategoryId,
                CategoryName = s.CategoryName,
                Amount = s.Amount,
                Memo = s.Memo
            }).ToList()
        };
    }

    [RelayCommand(CanExecute = nameof(CanFixAllUncategorized))]
    private async Task FixAllUncategorizedAsync()
    {
        // Get all uncategorized transactions regardless of current date filter
        var uncategorizedTransactions = _allTransactions
            .Where(t => !t.SelectedCategoryId.HasValue && !t.IsTransfer && t.Status != PendingTransactionStatus.Excluded)
            .ToList();

        if (uncategorizedTransactions.Count == 0)
        {
            InfoMessage = "No uncategorized transactions to fix.";
            return;
        }

        // Show progress with timer
        IsCategorizingAll = true;
        CategorizationProgressText = $"Processing 0 of {uncategorizedTransactions.Count}...";
        StartCategorizationTimer(uncategorizedTransactions.Count);

        // Mark all transactions as being categorized (shows gold dot)
        foreach (var t in uncategorizedTransactions)
        {
            t.IsCategorizingAI = true;
        }

        try
        {
            var transactionIds = uncategorizedTransactions.Select(t => t.Id).ToList();

            // Ids are taken from _allTransactions without the date filter, so the batch can cover
            // rows outside the visible range. Suggestions at or above 0.7 confidence are applied
            // by the handler; lower ones come back as suggestions only.
            var result = await _mediator.Send(new Application.Transactions.Commands.AutoCategorizeTransactions.AutoCategorizeTransactionsCommand(
                transactionIds,
                ApplyHighConfidence: true,
                ConfidenceThreshold: 0.7m), CancellationToken.None);

            var autoApplied = 0;
            var suggestions = 0;
            var processed = 0;

            // Update UI with results - show checkmark when done
            foreach (var txResult in result.Results)
            {
                var vm = uncategorizedTransactions.FirstOrDefault(t => t.Id == txResult.TransactionId);
                if (vm != null)
                {
                    var savedCallback = vm.OnCategoryChanged;
                    // Detaching OnCategoryChanged keeps these AI-driven assignments from firing
                    // the per-row change handler; the saved callback is restored afterwards, so
                    // both branches below must fall through to the restore.
                    vm.OnCategoryChanged = null;

                    if (txResult.WasApplied && txResult.SuggestedCategoryId.HasValue)
                    {
                        vm.SelectedCategoryId = txResult.SuggestedCategoryId;
                        vm.SelectedCategoryPath = FormatCategoryPath(txResult.SuggestedCategoryName);
                        vm.CategorySource = "AI";
                        autoApplied++;
                    }
                    else if (txResult.HasSuggestion && txResult.SuggestedCategoryId.HasValue)
                    {
                        // A suggestion only fills the displayed path and source;
                        // SelectedCategoryId stays null, so the row still counts as uncategorized
                        // until the user accepts it.
                        vm.SelectedCategoryPath = FormatCategoryPath(txResult.SuggestedCategoryName);
                        vm.CategorySource = "AI";
                        suggestions++;
                    }

                    // Restore runs for every matched row, including rows that got neither an
                    // applied category nor a suggestion, so the handler is never left detached.
                    vm.OnCategoryChanged = savedCallback;
                    vm.IsCategorizingAI = false;
                    processed++;
                    UpdateCategorizationProgress(processed);
                }
            }

            // Clear IsCategorizingAI for any transactions not in results (shouldn't happen, but safety)
            foreach (var t in uncategorizedTransactions)
            {
                // Rows whose id never appears in result.Results would otherwise keep the
                // in-progress marker; this pass clears every row that was flagged.
                t.IsCategorizingAI = false;
            }

            // Updated message for AI categorization
            var aiParts = new List<string>();
            if (autoApplied > 0) aiParts.Add($"{autoApplied} categorized automatically");
            if (suggestions > 0) aiParts.Add($"{suggestions} suggestions added (please review)");
            if (result.Failed > 0) aiParts.Add($"{result.Failed} could not be categorized");
            InfoMessage = aiParts.Count > 0
                ? $"AI Categorization: {string.Join(", ", aiParts)}"
                : "AI could not categorize any transactions.";

            // These counts are computed from row state rather than stored, so they are raised by
            // hand once the batch has mutated the rows.
            OnPropertyChanged(nameof(UncategorizedCount));
            OnPropertyChanged(nameof(AssistantCount));
            OnPropertyChanged(nameof(CanFixAllUncategorized));
        }
        catch (Exception ex)
        {
            SetError($"Batch categorization failed: {ex.Message}");
            foreach (var t in uncategorizedTransactions)
            {
                t.IsCategorizingAI = false;
            }
        }
        finally
        {
            // Runs on success, failure and cancellation alike so the command's busy flag and the
            // one-second timer are always released.
            IsCategorizingAll = false;
            StopCategorizationTimer();
            CategorizationProgressText = null;
        }
    }

    [RelayCommand]
    private async Task OpenAssistantAsync()
    {
        // Guards against a second open while the first is still loading or the dialog is showing,
        // since the flag stays set until the finally block.
        if (IsOpeningAssistant) return;
        IsOpeningAssistant = true;

        try
        {
            // Yield to let Avalonia render the "Loading..." state before heavy work
            await Task.Yield();
            // Task.Yield alone can resume before the dispatcher has painted the loading state; the
            // short delay gives Avalonia a frame to show it before the synchronous filtering and
            // DTO building below.
            await Task.Delay(50);
            // Date range used for filtering and for All-Accounts mode
            var (assistantStartDate, assistantEndDate) = GetDateRange();

            // Get filtered uncategorized transactions (respects account and date filter)
            var transactions = _allTransactions.AsEnumerable();
            if (assistantStartDate.HasValue)
            {
                var start = DateOnly.FromDateTime(assistantStartDate.Value);
                transactions = transactions.Where(t => t.Date >= start);
            }
            if (assistantEndDate.HasValue)
            {
                var end = DateOnly.FromDateTime(assistantEndDate.Value);
                transactions = transactions.Where(t => t.Date <= end);
            }

            // Convert to DTOs
            var forAssistant = transactions
                .Select(CreatePendingTransactionDto)
                .ToList();

            // The list holds every row in range, categorized or not; the assistant opens only if
            // at least one of them still needs categorization.
            if (!forAssistant.Any(CategorizationProgressCalculator.NeedsCategorization))
            {
                InfoMessage = "No uncategorized transactions to process.";
                return;
            }

            // Create logger using the created loggerFactory
            var assistantLogger = (_loggerFactory ?? NullLoggerFactory.Instance)
                .CreateLogger<CategorizationAssistantViewModel>();

            var assistantVm = new CategorizationAssistantViewModel(
                _mediator,
                _transactionProcessor ?? throw new InvalidOperationException("Transaction processor not available"),
                _batchCoordinator ?? throw new InvalidOperationException("Batch coordinator not available"),
                _amazonCoordinator ?? throw new InvalidOperationException("Amazon coordinator not available"),
                _splitCoordinator ?? throw new InvalidOperationException("Split coordinator not available"),
                assistantLogger,
                _aiCategorizationService,
                _amazonMatchingService,
                null,
                _aiSettingsProvider,
                null);
            assistantVm.CurrentAccountName = SelectedAccount?.AccountName;
            assistantVm.CategoryPathFormatter = FormatCategoryPath;

            // IMPORTANT: Set up the provider BEFORE InitializeAsync
            // Check if "All Accounts" is selected
            if (SelectedAccount?.AccountId == Guid.Empty)
            {
                assistantVm.IncludeAllAccounts = true;
            }

            // Set up function to fetch all accounts' uncategorized transactions (with same filters)
            assistantVm.GetAllAccountsTransactionsAsync = () => GetAllAccountsUncategorizedTransactionsAsync(assistantStartDate, assistantEndDate);

            // Pass the already-filtered transactions (respects account + date range cap)
            await assistantVm.InitializeAsync(forAssistant);

            var assistantDialog = new CategorizationAssistantDialog
            {
                DataContext = assistantVm
            };

            // Show as modal dialog from MainWindow
            var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as
                Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;

            if (mainWindow != null)
            {
                // ShowDialog is awaited so the refresh below happens only after the dialog closes;
                // the non-modal fallback returns immediately, so the refresh then runs while the
                // dialog is still open.
                await assistantDialog.ShowDialog(mainWindow);
            }
            else
            {
                assistantDialog.Show();
            }

            // If we were showing the category review queue, exit that view now
            CategoryReviewMode = false;

            // If we're showing excluded/reviewed transactions, refresh back to normal view
            if (ShowExcluded)
            {
                ShowAll = true;
            }

            // Refresh the data in case transactions were modified
            _cacheInvalidationService?.InvalidateAll("CategorizationAssistantCompleted");

            // Refresh using the filter-aware data load (respects date range, account, etc.)
            if (SelectedAccount != null)
            {
                // Guid.Empty is mapped to null, which loads every account.
                Guid? accountIdToUse = SelectedAccount.AccountId == Guid.Empty ? null : SelectedAccount.AccountId;
                await LoadTransactionsForAccountAsync(accountIdToUse);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error opening categorization assistant");
            InfoMessage = $"Failed to open assistant: {ex.Message}";
        }
        finally
        {
            IsOpeningAssistant = false;
        }
    }

    /// <summary>
    /// Returns one entry per account that has at least one transaction needing categorization in
    /// the range; accounts with none, or whose load throws, are left out, so the list can be empty.
    /// </summary>
    private async Task<IReadOnlyList<(Guid AccountId, string AccountName, IReadOnlyList<PendingTransactionDto> Transactions)>> GetAllAccountsUncategorizedTransactionsAsync(
        DateTime? startDate,
        DateTime? endDate)
    {
        var result = new List<(Guid AccountId, string AccountName, IReadOnlyList<PendingTransactionDto> Transactions)>();

        // Get earliest Amazon order date from the service (handles Amazon-specific filtering)
        DateOnly? earliestAmazonDate = null;
        try
        {
            // If this query throws, earliestAmazonDate stays null and the Amazon date condition
            // below lets every Amazon transaction through.
            var orderDate = await _mediator.Send(new Application.Amazon.Queries.GetEarliestAmazonOrderDateQuery());
            earliestAmazonDate = orderDate;
        }
        catch { }

        // Load transactions for each account card
        foreach (var accountCard in _allAccountCards)
        {
            try
            {
                var transactions = await _mediator.Send(new GetPendingTransactionsQuery(
                    AccountId: accountCard.AccountId,
                    Status: null));

                // Filter using shared logic from ViewModel
                var uncategorized = transactions
                    .Where(t =>
                        CategorizationProgressCalculator.NeedsCategorization(t)
                        && (!t.IsAmazonTransaction
                            || !t.AssignedCategoryId.HasValue
                            || !earliestAmazonDate.HasValue
                            || DateOnly.FromDateTime(t.Date) >= earliestAmazonDate.Value)) // Amazon filter
                    .Where(t => !startDate.HasValue || t.Date >= startDate.Value) // Date filter
                    .Where(t => !endDate.HasValue || t.Date <= endDate.Value)     // Date filter
                    .ToList();

                if (uncategorized.Count > 0)
                {
                    _logger?.LogDebug("Account {AccountName} has {Count} uncategorized transactions", accountCard.AccountName, uncategorized.Count);
                    result.Add((accountCard.AccountId, accountCard.AccountName, uncategorized));
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Failed to load transactions for account {AccountId}", accountCard.AccountId);
            }
        }

        _logger?.LogInformation("All Accounts scan: found {AccountCount} accounts with {TotalCount} total uncategorized transactions (EarliestAmazon={EarliestAmazon})",
            result.Count, result.Sum(r => r.Transactions.Count), earliestAmazonDate?.ToString() ?? "None");

        return result;
    }

    public IList<string> PayeeSuggestions
    {
        get => _payeeSuggestions;
        private set => SetProperty(ref _payeeSuggestions, value);
    }


    public IList<string> MemoSuggestionsForCurrentPayee
    {
        get => _memoSuggestionsForCurrentPayee;
        private set => SetProperty(ref _memoSuggestionsForCurrentPayee, value);
    }

    public bool NotInCategoryReviewMode => !CategoryReviewMode;

    public bool IsExcludedView => ShowExcluded;
    public bool ShowNormalActions => !CategoryReviewMode && !ShowExcluded;
    public bool ShowAmountColumn => AmountDisplayMode == AmountDisplayMode.SingleColumn;
    public bool ShowSpentReceivedColumns => AmountDisplayMode == AmountDisplayMode.DebitCredit;
    public bool ShowLargeCards => AccountCardDisplayMode == AccountCardDisplayMode.LargeCards;
    public bool ShowCompactCards => AccountCardDisplayMode == AccountCardDisplayMode.CompactCards;
    public bool ShowDropdownList => AccountCardDisplayMode == AccountCardDisplayMode.DropdownList;
    public bool ShowAccountColumn => SelectedAccount?.AccountId == Guid.Empty;

    // Custom date range visibility (matches AnalyticsTool pattern)
    public bool IsCustomDateRange => SelectedDateRange == DateRangePreset.Custom;

    // Helper properties for active filters UI
    public bool HasPayeeSearch => !string.IsNullOrWhiteSpace(PayeeSearch);
    public bool HasCategorySearch => !string.IsNullOrWhiteSpace(CategorySearch);
    public bool HasAmountSearch => !string.IsNullOrWhiteSpace(AmountSearch);
    public bool HasDateFilter => SelectedDateRange != DateRangePreset.AllTime;
    public bool HasAnyFilter => HasPayeeSearch || HasCategorySearch || HasAmountSearch ||
                                HasDateFilter || ShowUncategorizedOnly || ShowSplitsOnly ||
                                CategoryReviewMode || !ShowAll;
    public bool HasTransactions => Transactions.Count > 0;

    // Empty state - no results from search/filter
    public bool ShowEmptyState => !HasTransactions && !IsLoading && !HasError;

    // Selection state - for batch actions
    public bool HasSelection => SelectedCount > 0;

    // Account card states
    public bool HasAccounts => AccountCards.Count > 0;
    public bool HasMultipleAccounts => AccountCards.Count > 1;
    /// <summary>
    /// -1 when nothing is selected or the selection is not in AccountCards.
    /// </summary>
    private int SelectedAccountIndex => SelectedAccount == null ? -1 : AccountCards.IndexOf(SelectedAccount);
    public bool ShowNoAccountsState => !HasAccounts && !IsLoading;

    // QBO migration option visibility (hidden by default in production)
    public bool CanShowQboMigration => _settingsService?.ShowQboMigrationOption == true;

    // Dialog states - used to hide payee autocomplete popups when dialogs are open
    public bool IsAnyDialogOpen => IsRulesDialogOpen || IsBankSetupOpen || IsTagsDialogOpen ||
                                   IsSimpleFinMappingDialogOpen || IsSyncProgressDialogOpen ||
                                   IsSplitEditorDialogOpen || IsTransactionEditorDialogOpen ||
                                   IsDuplicateReviewDialogOpen;

    // Info message state
    public bool HasInfoMessage => !string.IsNullOrEmpty(InfoMessage);

    // Categorization progress timer
    private void StartCategorizationTimer(int totalCount)
    {
        // Stopping first unhooks and discards any timer left from an earlier run, so only one Tick
        // handler is ever attached.
        StopCategorizationTimer();
        _categorizationTotalCount = totalCount;
        _categorizationProcessedCount = 0;
        _categorizationStopwatch = System.Diagnostics.Stopwatch.StartNew();
        CategorizationElapsedText = "0:00";
        CategorizationEstimatedText = "calculating...";
        _categorizationTimer = new Avalonia.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _categorizationTimer.Tick += OnCategorizationTimerTick;
        _categorizationTimer.Start();
    }

    private void StopCategorizationTimer()
    {
        if (_categorizationTimer != null)
        {
            _categorizationTimer.Tick -= OnCategorizationTimerTick;
            _categorizationTimer.Stop();
            _categorizationTimer = null;
        }
        _categorizationStopwatch?.Stop();
        _categorizationStopwatch = null;
        CategorizationElapsedText = null;
        CategorizationEstimatedText = null;
    }

    private void OnCategorizationTimerTick(object? sender, EventArgs e)
    {
        // A tick already queued when the timer was stopped finds the stopwatch cleared and does
        // nothing.
        if (_categorizationStopwatch == null) return;

        var elapsed = _categorizationStopwatch.Elapsed;
        CategorizationElapsedText = elapsed.TotalHours >= 1
            ? elapsed.ToString(@"h\:mm\:ss")
            : elapsed.ToString(@"m\:ss");

        // Calculate estimate after we have a few transactions done
        if (_categorizationProcessedCount >= 3 && elapsed.TotalSeconds >= 3 && _categorizationTotalCount > 0)
        {
            // Example: 6 done in 12 s gives 0.5 per second; with 40 total, 34 remain, so the
            // estimate is 68 s, shown as "~1:08".
            var rate = _categorizationProcessedCount / elapsed.TotalSeconds;
            var remaining = _categorizationTotalCount - _categorizationProcessedCount;
            var estimateSeconds = rate > 0 ? remaining / rate : 0;
            var estimate = TimeSpan.FromSeconds(Math.Max(0, estimateSeconds));

            CategorizationEstimatedText = estimate.TotalHours >= 1
                ? "~" + estimate.ToString(@"h\:mm\:ss")
                : "~" + estimate.ToString(@"m\:ss");
        }
        else if (_categorizationProcessedCount > 0)
        {
            CategorizationEstimatedText = "calculating...";
        }
    }

    /// <summary>
    /// Updates the categorization progress tracker. Called when each transaction is processed.
    /// </summary>
    private void UpdateCategorizationProgress(int processedCount)
    {
        _categorizationProcessedCount = processedCount;
    }

    // Computed count that respects date filters
    public int UncategorizedCount => GetDateFilteredTransactions().Count(IsUncategorized);

    // Same as UncategorizedCount but also counts transactions needing AI review
    // (e.g., Amazon matched transactions with confirmed category but no AI categorization yet)
    public int AssistantCount => GetDateFilteredTransactions().Count(NeedsAssistant);

    /// <summary>
    /// Split rows count as uncategorized only when some split line lacks a category; Amazon splits
    /// always count as categorized.
    /// </summary>
    private static bool IsUncategorized(PendingTransactionRowViewModel t)
    {
        // Transfers are intentionally uncategorized - exclude them from counts
        if (t.IsTransfer)
            return false;

        // Amazon matched transactions are considered categorized (AI will fill in detailed split categories)
        if (t.IsSplit)
        {
            if (t.IsAmazonTransaction)
                return false;
            return t.Splits.Any(s => !s.CategoryId.HasValue);
        }
        return !t.SelectedCategoryId.HasValue;
    }

    /// <summary>
    /// Unlike IsUncategorized, Amazon rows count here even when they already have a category, so
    /// AssistantCount can exceed UncategorizedCount.
    /// </summary>
    private static bool NeedsAssistant(PendingTransactionRowViewModel t)
    {
        if (t.IsTransfer) return false;
        if (t.IsSplit)
            return t.Splits.Any(s => !s.CategoryId.HasValue);
        if (!t.SelectedCategoryId.HasValue) return true;
        // Amazon transactions need AI categorization for line item details even with a confirmed category
        return t.IsAmazonTransaction;
    }

    /// <summary>
    /// Depends on AssistantCount, not UncategorizedCount, so the command can be enabled when only
    /// already-categorized Amazon rows remain.
    /// </summary>
    public bool CanFixAllUncategorized => !IsCategorizingAll && AssistantCount > 0;

    /// <summary>
    /// Count of transactions eligible for bulk "Confirm Matches" (>= 80% confidence, not already excluded).
    /// </summary>
    public int HighConfidenceMatchCount => _allTransactions.Count(t =>
        t.Status != PendingTransactionStatus.Excluded &&
        t.MatchConfidencePercent >= 80);

    /// <summary>
    /// Whether any transactions are eligible for bulk confirmation.
    /// </summary>
    public bool HasHighConfidenceMatches => HighConfidenceMatchCount > 0;

    /// <summary>
    /// Count of matched transactions that are categorized and ready for final review.
    /// Includes single-category (SelectedCategoryId is set) and split transactions where
    /// every split line has a category (used for Amazon matches with nested item splits).
    /// </summary>
    public int CategorizedForReviewCount => _allTransactions.Count(
        t => (t.SelectedCategoryId.HasValue || (t.IsSplit && t.Splits.All(s => s.CategoryId.HasValue)))
             && t.Status == PendingTransactionStatus.ForReview);

    /// <summary>
    /// Whether there are any categorized matches ready for finalization.
    /// </summary>
    public bool HasCategorizedForReview => CategorizedForReviewCount > 0;

    /// <summary>
    /// Whether the return-to-reconciliation banner should be visible.
    /// </summary>
    public bool ShowReturnToReconciliationBanner => ReturnToReconciliationAccountId.HasValue;
}
