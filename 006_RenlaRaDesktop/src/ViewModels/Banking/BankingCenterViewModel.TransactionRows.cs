/*
 * Loads the pending bank transactions for one account into row view models and handles the inline
 * edits made on those rows. LoadTransactionsForAccountAsync gets the raw list from the
 * coordinator, runs retroactive matching and enrichment on a background task, and maps each DTO
 * through MapToViewModel into _allTransactions before it refreshes counts, payee suggestions and
 * the filter. MapToViewModel wires each row's callbacks back to the handlers here. Those handlers
 * resolve typed category text against Categories, may ask the user to confirm a transfer match,
 * and save through MediatR commands. _enrichCts and _enrichmentTask are shared across loads, and
 * each new load cancels and replaces them.
 */
using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Banking.Coordinators;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Common;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Banking;
using RenlaRa.Desktop.Models;

namespace RenlaRa.Desktop.ViewModels.Banking;

public partial class BankingCenterViewModel
{
    /// <summary>
    /// Each call replaces the previous load. A null accountId is still passed to the coordinator,
    /// but retroactive matching is skipped for it.
    /// </summary>
    private async Task LoadTransactionsForAccountAsync(Guid? accountId)
    {
        // Cancel any in-flight enrichment from a prior load
        _enrichCts?.Cancel();
        // The previous task is awaited before its token source is disposed, so it never runs
        // against a disposed source. Its failures are ignored or logged at debug level because a
        // new load is replacing it.
        if (_enrichmentTask != null)
        {
            try { await _enrichmentTask; }
            catch (OperationCanceledException) { }
            catch (ObjectDisposedException) { }
            catch (Exception ex) { _logger?.LogDebug(ex, "[BankingCenter] Previous enrichment task ended with error"); }
            _enrichmentTask = null;
        }
        _enrichCts?.Dispose();

        // The token is copied into a local, so a later load that swaps _enrichCts cannot change
        // the token this load checks.
        _enrichCts = new CancellationTokenSource();
        var enrichCt = _enrichCts.Token;

        IsEnriching = true;
        // Both lists are emptied before the await, so the view shows no rows while loading and
        // IsEnriching stays true until the finally block.
        _allTransactions.Clear();
        Transactions.Clear();

        PendingTransactionListResult? rawResult = null;
        try
        {
            rawResult = await _pendingListCoordinator.LoadTransactionsRawAsync(accountId);

            // An empty result still refreshes counts, suggestions and the filter, so the cleared
            // list shows in the view. The finally block still resets IsEnriching.
            if (rawResult.Transactions.Count == 0)
            {
                UpdateTransactionCounts();
                RefreshPayeeSuggestions();
                ApplyFilter();
                return;
            }

            // Enrichment: run matching first, then enrich
            _enrichmentTask = Task.Run(async () =>
            {
                // Matching runs before enrichment so that enrichment sees any new matches.
                // Matching catches its own errors, so a matching failure does not stop enrichment.
                await RunMatchingForUnmatchedTransactionsAsync(accountId);
                return await _pendingListCoordinator.EnrichTransactionsAsync(
                    rawResult.Transactions, accountId, enrichCt);
            }, enrichCt);

            // The stored task is cast back to its typed form to read the enriched result.
            var enriched = await (Task<PendingTransactionListResult>)_enrichmentTask;

            // If a newer load cancelled this one after enrichment finished, its rows are dropped
            // so they don't mix into the newer list.
            if (enrichCt.IsCancellationRequested) return;

            foreach (var tx in enriched.Transactions)
                _allTransactions.Add(MapToViewModel(tx));

            UpdateTransactionCounts();
            RefreshPayeeSuggestions();
            ApplyFilter();
        }
        catch (OperationCanceledException)
        {
            // Cancellation exits quietly, with no rows added and no error shown.
            return;
        }
        catch (ObjectDisposedException)
        {
            // A refresh tore down the DbContext scope while enrichment was still reading from it.
            _logger?.LogDebug("[BankingCenter] Enrichment aborted: DbContext scope was disposed (refresh during processing)");
            return;
        }
        catch (Exception ex)
        {
            // If only enrichment failed, the unenriched raw rows are still shown. If
            // LoadTransactionsRawAsync itself threw, rawResult is null and only the error is set.
            if (rawResult?.Transactions.Count > 0)
            {
                foreach (var tx in rawResult.Transactions)
                    _allTransactions.Add(MapToViewModel(tx));
                UpdateTransactionCounts();
                RefreshPayeeSuggestions();
                ApplyFilter();
            }
            SetError($"Failed to load pending transactions: {ex.Message}");
        }
        finally
        {
            // This runs on every exit path, including the early return for an empty list and the
            // cancellation returns.
            IsEnriching = false;
            _enrichmentTask = null;
        }
    }

    /// <summary>
    /// Runs retroactive matching for pending transactions on this account.
    /// </summary>
    private async Task RunMatchingForUnmatchedTransactionsAsync(Guid? accountId)
    {
        // With no account there is nothing to match against, so matching is skipped.
        if (accountId == null) return;

        try
        {
            // An unsuccessful result or zero new matches is silent. Exceptions are logged as
            // warnings and swallowed so that enrichment can continue.
            var result = await _mediator.Send(new RunMatchingForPendingTransactionsCommand(accountId.Value));

            if (result.Success && result.NewMatchesFound > 0)
            {
                _logger?.LogInformation("[BankingCenter] Retroactive matching found {Count} new matches for account {AccountId}",
                    result.NewMatchesFound, accountId);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "[BankingCenter] Failed to run retroactive matching for account {AccountId}", accountId);
        }
    }

    /// <summary>
    /// The category text follows a fixed order. A recorded transfer shows "[TransferAccountName]".
    /// A detected transfer shows the account name, else the masked digits, else a prompt. Anything
    /// else shows the assigned category path in the current display mode. For example, a detected
    /// transfer with digits "1234" and no name shows "[Account ...1234]".
    /// </summary>
    private PendingTransactionRowViewModel MapToViewModel(PendingTransactionDto dto)
    {
        // Unknown or missing status strings fall back to ForReview rather than failing the mapping.
        var status = Enum.TryParse<PendingTransactionStatus>(dto.Status, out var s)
            ? s
            : PendingTransactionStatus.ForReview;

        string? categoryText;
        if (dto.IsTransfer)
            categoryText = $"[{dto.TransferAccountName}]";
        else if (dto.IsDetectedTransfer)
        {
            if (!string.IsNullOrEmpty(dto.DetectedTransferAccountName))
                categoryText = $"[{dto.DetectedTransferAccountName}]";
            else if (!string.IsNullOrEmpty(dto.DetectedTransferAccountDigits))
                categoryText = $"[Account ...{dto.DetectedTransferAccountDigits}]";
            else
                categoryText = "[Transfer - select account]";
        }
        else
            categoryText = FormatCategoryPath(dto.AssignedCategoryName);

        // When no category is assigned, a detected transfer's account Id stands in for it, so the
        // row preselects that account. The same Id becomes the suggestion.
        var effectiveCategoryId = dto.AssignedCategoryId;
        if (effectiveCategoryId == null && dto.IsDetectedTransfer && dto.DetectedTransferAccountId != null)
            effectiveCategoryId = dto.DetectedTransferAccountId;

        // The amount is split into Spent and Received: -25.00 gives Spent 25.00 and Received null,
        // 40.00 gives Received 40.00, and zero leaves both null. PayeeName prefers the matched
        // payee, and Memo falls back to the bank payee name. A detected transfer counts as a
        // transfer only when an account was identified.
        var vm = new PendingTransactionRowViewModel
        {
            CategoryPathFormatter = FormatCategoryPath,
            Id = dto.Id,
            AccountId = dto.AccountId,
            AccountName = dto.AccountName,
            LinkedAccountId = dto.LinkedAccountId,
            Date = DateOnly.FromDateTime(dto.Date),
            Description = dto.DisplayName,
            EditableDescription = dto.DisplayName,
            Amount = dto.Amount,
            Spent = dto.Amount < 0 ? Math.Abs(dto.Amount) : null,
            Received = dto.Amount > 0 ? dto.Amount : null,
            Status = status,
            PayeeName = dto.MatchedPayeeName ?? dto.PayeeName,
            Memo = dto.Memo ?? dto.PayeeName,
            SelectedCategoryId = effectiveCategoryId,
            SelectedCategoryPath = categoryText,
            SuggestedCategoryId = effectiveCategoryId,
            SuggestionText = categoryText,
            HasSuggestion = effectiveCategoryId != null || dto.IsDetectedTransfer,
            IsTransfer = dto.IsTransfer || (dto.IsDetectedTransfer && dto.DetectedTransferAccountId.HasValue),
            TransferAccountId = dto.TransferAccountId ?? dto.DetectedTransferAccountId,
            TransferAccountName = dto.TransferAccountName ?? dto.DetectedTransferAccountName,
            AiSuggestedCategoryName = dto.AiSuggestedCategoryName,
            HasPotentialMatch = dto.HasMatch,
            PotentialMatchId = dto.MatchedTransactionId,
            MatchConfidencePercent = dto.MatchConfidencePercent,
            MatchType = dto.MatchType,
            CategorySource = dto.CategorySource,
            IsAmazonTransaction = dto.IsAmazonTransaction,
            HasAmazonOrderMatch = dto.HasAmazonOrderMatch,
            AmazonOrderNumber = dto.AmazonOrderNumber,
            IsAmazonSubscription = dto.IsAmazonSubscription,
            AmazonSubscriptionType = dto.AmazonSubscriptionType,
            AmazonSuggestedCategoryName = dto.AmazonSuggestedCategoryName,
            OriginalTransactionCode = dto.TransactionCode,
            IsDetectedTransfer = dto.IsDetectedTransfer,
            DetectedTransferAccountName = dto.DetectedTransferAccountName,
            DetectedTransferAccountId = dto.DetectedTransferAccountId,
            DetectedTransferAccountDigits = dto.DetectedTransferAccountDigits,
            NeedsTransferReview = dto.NeedsTransferReview,
            Tags = dto.TagNames.ToList(),
        };

        // Each split's category name is formatted in the same display mode as the row's own
        // category.
        if (dto.Splits.Count > 0)
        {
            foreach (var split in dto.Splits)
            {
                vm.Splits.Add(new SplitLineViewModel
                {
                    CategoryId = split.CategoryId,
                    CategoryName = FormatCategoryPath(split.CategoryName),
                    Amount = split.Amount,
                    Memo = split.Memo,
                });
            }
        }

        // These callbacks send row edits back to the handlers below. Through them, each row holds
        // a reference to this view model.
        vm.OnCategoryChanged = OnTransactionCategoryChanged;
        vm.OnMemoEdited = OnTransactionMemoChanged;
        vm.OnPayeeEdited = OnTransactionPayeeChanged;
        vm.OnSelectionChanged = _ => OnTransactionSelectionChanged();

        return vm;
    }

    /// <summary>
    /// Any non-default display mode picks the leaf name. The default mode, or a missing settings
    /// service, uses the full Name.
    /// </summary>
    private string GetCategoryDisplayName(CategoryLookupItem item)
    {
        return (_settingsService?.CategoryDisplayMode ?? default(CategoryDisplayMode)) != default(CategoryDisplayMode)
            ? item.LeafName
            : item.Name;
    }

    /// <summary>
    /// Empty text and bracketed account names pass through unchanged. In LeafOnly mode only the
    /// text after the last colon is kept, untrimmed: "System: Food: Groceries" becomes "
    /// Groceries".
    /// </summary>
    private string? FormatCategoryPath(string? fullPath)
    {
        if (string.IsNullOrEmpty(fullPath) || fullPath.StartsWith('['))
            return fullPath;

        if (_settingsService?.CategoryDisplayMode == CategoryDisplayMode.LeafOnly && fullPath.Contains(':'))
        {
            return fullPath[(fullPath.LastIndexOf(':') + 1)..];
        }
        return fullPath;
    }

    /// <summary>
    /// Resolves SelectedCategoryPath (typed by user) to a CategoryId by looking up
    /// the Categories collection. Supports full path (System: Food: Groceries),
    /// bare leaf name (Groceries), and account names ([Savings]).
    /// </summary>
    private void ResolveCategoryFromPath(PendingTransactionRowViewModel transaction)
    {
        // Blank text clears only the category Id here. OnTransactionCategoryChanged clears the
        // transfer fields.
        if (string.IsNullOrWhiteSpace(transaction.SelectedCategoryPath))
        {
            transaction.SelectedCategoryId = null;
            return;
        }

        var path = transaction.SelectedCategoryPath;

        // The first pass compares the text, case-insensitively, with the full path or display
        // name. The first entry in Categories wins, so duplicate names resolve to the earliest
        // one.
        var match = Categories.FirstOrDefault(c =>
            c.FullPath.Equals(path, StringComparison.OrdinalIgnoreCase) ||
            c.Name.Equals(path, StringComparison.OrdinalIgnoreCase));

        // The second pass runs only for text without a colon. It accepts a full path whose text
        // after a colon equals the typed text exactly.
        if (match == null && !path.Contains(':'))
        {
            match = Categories.FirstOrDefault(c =>
                c.FullPath.EndsWith(":" + path, StringComparison.OrdinalIgnoreCase) ||
                c.Name.Equals(path, StringComparison.OrdinalIgnoreCase));
        }

        // Last resort: match by leaf name only
        if (match == null)
        {
            // The leaf-name fallback also runs for text that contains colons but matched nothing
            // earlier.
            match = Categories.FirstOrDefault(c =>
                c.LeafName.Equals(path, StringComparison.OrdinalIgnoreCase));
        }

        // With no match, the row keeps its previous category Id and transfer fields.
        if (match != null)
        {
            transaction.SelectedCategoryId = match.Id;
            if (match.IsAccount)
            {
                // Choosing an account entry makes the row a transfer to that account, and its Id
                // is both the category and transfer account Id. "[Savings]" gives the name
                // "Savings".
                transaction.IsTransfer = true;
                transaction.TransferAccountId = match.Id;
                // Extract account name from display name (strip brackets)
                transaction.TransferAccountName = match.Name.TrimStart('[').TrimEnd(']');
            }
            else
            {
                transaction.IsTransfer = false;
                transaction.TransferAccountId = null;
                transaction.TransferAccountName = null;
            }
        }
    }

    /// <summary>
    /// Because this is async void, exceptions cannot reach the caller, so all of them are caught
    /// and logged. The order matters: resolve the text, mark it Manual, warn, clear the transfer if
    /// the text is empty, confirm a transfer match, save, invalidate caches, auto-apply, then
    /// refresh counts.
    /// </summary>
    private async void OnTransactionCategoryChanged(PendingTransactionRowViewModel transaction)
    {
        try
        {
            ResolveCategoryFromPath(transaction);

            transaction.CategorySource = "Manual";

            // Warn when a transfer is reclassified as a regular category
            if (!transaction.IsTransfer && (transaction.WasImportedAsTransfer || transaction.IsDetectedTransfer))
            {
                ShowWarning("This transaction was originally imported as a transfer. Assigning a regular category will override the transfer classification.", "Transfer Reclassification");
            }

            // Clear the transfer when the category has been emptied
            if (string.IsNullOrWhiteSpace(transaction.SelectedCategoryPath))
            {
                transaction.IsTransfer = false;
                transaction.TransferAccountId = null;
                transaction.TransferAccountName = null;
            }

            // This stays null when the row is not a transfer or when no existing transaction is
            // chosen as its counterpart.
            Guid? matchingTransferId = null;
            if (transaction.IsTransfer && transaction.TransferAccountId != null)
            {
                // The absolute amount is passed, so the sign of the row does not matter when
                // finding counterpart candidates.
                var matchResult = await CheckForTransferMatchWithResultAsync(
                    transaction.Id,
                    transaction.TransferAccountId.Value,
                    Math.Abs(transaction.Amount),
                    transaction.Date,
                    transaction.AccountName ?? "Unknown",
                    transaction.PayeeName ?? "");

                // Cancel reverts the row to an uncategorized non-transfer and returns before
                // anything is saved or invalidated.
                if (matchResult.Item1 == Desktop.Dialogs.TransferMatchResult.Cancel)
                {
                    transaction.IsTransfer = false;
                    transaction.TransferAccountId = null;
                    transaction.TransferAccountName = null;
                    transaction.SelectedCategoryPath = null;
                    transaction.SelectedCategoryId = null;
                    return;
                }

                matchingTransferId = matchResult.Item2;
            }

            // For a transfer, the category Id is sent as null because SelectedCategoryId holds the
            // account Id.
            await _mediator.Send(new UpdatePendingTransactionCategoryCommand(
                transaction.Id,
                transaction.IsTransfer ? null : transaction.SelectedCategoryId,
                transaction.IsTransfer,
                transaction.TransferAccountId,
                matchingTransferId));
            _cacheInvalidationService?.InvalidateTransactions("InlineCategoryChange");

            // Auto-apply category to other pending transactions with same payee
            if (transaction.SelectedCategoryId != null && !string.IsNullOrWhiteSpace(transaction.SelectedCategoryPath) && !transaction.IsTransfer)
            {
                await AutoApplyCategoryToMatchingPayeesAsync(transaction);
            }

            // These notifications come after the save so that the bound counts reflect the new
            // category.
            OnPropertyChanged(nameof(UncategorizedCount));
            OnPropertyChanged(nameof(AssistantCount));
            OnPropertyChanged(nameof(CanFixAllUncategorized));
            OnPropertyChanged(nameof(CategorizedForReviewCount));
            OnPropertyChanged(nameof(HasCategorizedForReview));

            _logger?.LogDebug("Category updated for transaction {Id}: {CategoryId}", transaction.Id, transaction.SelectedCategoryId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to save category change for transaction {Id}", transaction.Id);
        }
    }

    /// <summary>
    /// The toolkit generates ClearTransferCommand from this method. The row is reset locally before
    /// saving. If the save throws, the row stays cleared and only the error is logged.
    /// </summary>
    [RelayCommand]
    private async Task ClearTransferAsync(PendingTransactionRowViewModel? transaction)
    {
        if (transaction == null)
            return;

        try
        {
            transaction.IsTransfer = false;
            transaction.TransferAccountId = null;
            transaction.TransferAccountName = null;
            transaction.IsDetectedTransfer = false;
            transaction.SelectedCategoryPath = null;
            transaction.SelectedCategoryId = null;

            await _mediator.Send(new UpdatePendingTransactionCategoryCommand(
                transaction.Id,
                null,
                false,
                null,
                null));
            _cacheInvalidationService?.InvalidateTransactions("ClearTransfer");

            OnPropertyChanged(nameof(UncategorizedCount));
            OnPropertyChanged(nameof(AssistantCount));
            OnPropertyChanged(nameof(CanFixAllUncategorized));
            OnPropertyChanged(nameof(CategorizedForReviewCount));
            OnPropertyChanged(nameof(HasCategorizedForReview));

            _logger?.LogDebug("Transfer cleared for transaction {Id}", transaction.Id);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to clear transfer for transaction {Id}", transaction.Id);
        }
    }

    /// <summary>
    /// Only Memo is set on the request. A null memo is sent as is, and failures are logged, not
    /// shown.
    /// </summary>
    private async void OnTransactionMemoChanged(PendingTransactionRowViewModel transaction)
    {
        try
        {
            await _mediator.Send(new UpdateTransactionCommand(transaction.Id, new UpdateTransactionRequest { Memo = transaction.Memo }, false));
            _logger?.LogDebug("Memo updated for transaction {Id}", transaction.Id);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to save memo change for transaction {Id}", transaction.Id);
        }
    }

    /// <summary>
    /// The payee comes from the editable description. Blank edits are ignored and never saved.
    /// </summary>
    private async void OnTransactionPayeeChanged(PendingTransactionRowViewModel transaction)
    {
        var newPayee = transaction.EditableDescription;
        if (string.IsNullOrWhiteSpace(newPayee))
            return;

        try
        {
            await _mediator.Send(new UpdateTransactionCommand(transaction.Id, new UpdateTransactionRequest { Payee = newPayee }, false));
            _logger?.LogDebug("Payee updated to '{Payee}' for transaction {Id}", newPayee, transaction.Id);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to save payee change for transaction {Id}", transaction.Id);
        }
    }

    /// <summary>
    /// Returns the Id of the transaction to link as the counterpart, or null. No candidates gives
    /// null. A single candidate on the same date links automatically. So does a set whose trimmed
    /// payees are all equal, case-insensitively, when the first candidate is on the same date:
    /// "ACME" and "acme " count as one. Otherwise a dialog decides, and only LinkMatch yields an
    /// Id. Errors give null.
    /// </summary>
    private async Task<Guid?> CheckForTransferMatchAsync(
        Guid sourceTransactionId,
        Guid targetAccountId,
        decimal absoluteAmount,
        DateOnly sourceDate,
        string sourceAccountName,
        string sourcePayee)
    {
        try
        {
            var candidates = (await _mediator.Send(new FindTransferMatchCandidatesQuery(
                sourceTransactionId, targetAccountId, absoluteAmount, sourceDate))).ToList();

            if (candidates.Count == 0) return null;

            if (candidates.Count == 1 && candidates[0].Date == sourceDate)
                return candidates[0].TransactionId;

            var uniquePayees = candidates.Select(c => (c.PayeeName ?? "").Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (uniquePayees.Count <= 1 && candidates[0].Date == sourceDate)
                return candidates[0].TransactionId;

            // The dialog is shown only in a classic desktop lifetime that has a main window.
            // Without one, the method returns null with no prompt.
            if (Avalonia.Application.Current?.ApplicationLifetime is
                Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                desktop.MainWindow is { } mainWindow)
            {
                var (result, selectedId) = await TransferMatchConfirmationDialog.ShowAsync(
                    mainWindow, sourceAccountName, sourceDate, sourcePayee, absoluteAmount, candidates);

                return result switch
                {
                    Desktop.Dialogs.TransferMatchResult.LinkMatch => selectedId,
                    Desktop.Dialogs.TransferMatchResult.CreateNew => null,
                    _ => null
                };
            }

            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to check for transfer match candidates");
            return null;
        }
    }

    /// <summary>
    /// Uses the same rules as CheckForTransferMatchAsync but also returns the dialog result, so the
    /// caller can tell Cancel apart from CreateNew.
    /// </summary>
    private async Task<(Desktop.Dialogs.TransferMatchResult result, Guid? selectedTransactionId)> CheckForTransferMatchWithResultAsync(
        Guid sourceTransactionId,
        Guid targetAccountId,
        decimal absoluteAmount,
        DateOnly sourceDate,
        string sourceAccountName,
        string sourcePayee)
    {
        try
        {
            var candidates = (await _mediator.Send(new FindTransferMatchCandidatesQuery(
                sourceTransactionId, targetAccountId, absoluteAmount, sourceDate))).ToList();

            // With no candidates the result is CreateNew, so the transfer is saved without a
            // counterpart.
            if (candidates.Count == 0) return (Desktop.Dialogs.TransferMatchResult.CreateNew, null);

            if (candidates.Count == 1 && candidates[0].Date == sourceDate)
                return (Desktop.Dialogs.TransferMatchResult.LinkMatch, candidates[0].TransactionId);

            var uniquePayees = candidates.Select(c => (c.PayeeName ?? "").Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (uniquePayees.Count <= 1 && candidates[0].Date == sourceDate)
                return (Desktop.Dialogs.TransferMatchResult.LinkMatch, candidates[0].TransactionId);

            if (Avalonia.Application.Current?.ApplicationLifetime is
                Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop &&
                desktop.MainWindow is { } mainWindow)
            {
                var (result, selectedId) = await TransferMatchConfirmationDialog.ShowAsync(
                    mainWindow, sourceAccountName, sourceDate, sourcePayee, absoluteAmount, candidates);
                // The dialog's own choice is passed through unchanged, including Cancel.
                return (result, selectedId);
            }

            return (Desktop.Dialogs.TransferMatchResult.CreateNew, null);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to check for transfer match candidates");
            // Errors are reported as CreateNew, so a failed lookup still lets the category edit be
            // saved instead of cancelling it.
            return (Desktop.Dialogs.TransferMatchResult.CreateNew, null);
        }
    }
}
