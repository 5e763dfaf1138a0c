/*
 * Loads pending transfer-match suggestions through the mediator, wraps each one in a row view
 * model and lets the user confirm, reject or bulk-confirm them. Each row holds callbacks back into
 * the dialog view model, so a click on a row runs ConfirmMatch or RejectMatch, which remove the
 * row and update the session counters. RunMatchingAsync sends a matching command and then reloads
 * the list. HasPendingMatches and ShowEmptyState are computed, so every method that changes
 * PendingMatches raises their change notifications by hand.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Banking;

/// <summary>
/// Transfer Match Review dialog ViewModel for reviewing and confirming detected transfers.
/// </summary>
public partial class TransferMatchReviewViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// May be null; every use goes through ?., so cache invalidation is simply skipped when no
    /// service was supplied.
    /// </summary>
    private readonly ICacheInvalidationService? _cacheInvalidationService;

    [ObservableProperty]
    private string? _statusMessage;

    /// <summary>
    /// Running totals for the dialog's lifetime; reloading the list does not reset them.
    /// </summary>
    [ObservableProperty]
    private int _confirmedCount;

    [ObservableProperty]
    private int _rejectedCount;

    /// <summary>
    /// Gets a value indicating whether there are pending matches.
    /// </summary>
    public bool HasPendingMatches => PendingMatches.Count > 0;

    /// <summary>
    /// Gets a value indicating whether to show the empty state.
    /// </summary>
    public bool ShowEmptyState => !HasPendingMatches && !IsLoading;

    /// <summary>
    /// Gets the collection of pending matches.
    /// </summary>
    public ObservableCollection<TransferMatchRowViewModel> PendingMatches { get; } = new();

    /// <summary>
    /// Available confidence thresholds for filtering.
    /// </summary>
    public static int[] ConfidenceOptions { get; } = { 60, 70, 80, 90 };

    /// <summary>
    /// The default of 60 equals the lowest entry in ConfidenceOptions. Changing the value triggers
    /// a reload through OnMinimumConfidenceChanged.
    /// </summary>
    [ObservableProperty]
    private int _minimumConfidence = 60;

    partial void OnMinimumConfidenceChanged(int value)
    {
        // The returned task is discarded. LoadPendingMatchesAsync catches its own exceptions and
        // reports them through SetError, so nothing is lost unobserved.
        _ = LoadPendingMatchesAsync();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TransferMatchReviewViewModel"/> class.
    /// </summary>
    /// <param name="mediator">The mediator for handling requests.</param>
    /// <param name="cacheInvalidationService">Optional cache invalidation service.</param>
    public TransferMatchReviewViewModel(IMediator mediator, ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _cacheInvalidationService = cacheInvalidationService;

        // Load pending matches on initialization
        _ = LoadPendingMatchesAsync();
    }

    /// <summary>
    /// The toolkit generates LoadPendingMatchesCommand from this method.
    /// </summary>
    [RelayCommand]
    private async Task LoadPendingMatchesAsync()
    {
        IsLoading = true;
        ClearError();
        StatusMessage = null;

        try
        {
            // The list is cleared before the query runs, so a failed query leaves the list empty
            // with the error set.
            PendingMatches.Clear();

            // Passes the currently selected MinimumConfidence and leaves AccountId null.
            var query = new GetPendingTransferMatchesQuery(
                AccountId: null,
                MinConfidence: MinimumConfidence);

            var matches = await _mediator.Send(query);

            foreach (var match in matches)
            {
                // Wires the row's confirm and reject callbacks to this view model; a row without
                // them does nothing when clicked.
                var matchVm = new TransferMatchRowViewModel(match)
                {
                    OnConfirmRequested = ConfirmMatch,
                    OnRejectRequested = RejectMatch
                };
                PendingMatches.Add(matchVm);
            }

            // The collection's own change events do not notify the computed properties, so they
            // are raised here.
            OnPropertyChanged(nameof(HasPendingMatches));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        catch (Exception ex)
        {
            SetError($"Failed to load pending matches: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task RunMatchingAsync()
    {
        IsLoading = true;
        ClearError();
        StatusMessage = "Scanning for transfer matches...";

        try
        {
            // All filters are left null. The threshold of 90 equals the cutoff used by
            // ConfirmAllHighConfidenceAsync and the High band in ConfidenceClass.
            var command = new RunTransferMatchingCommand(
                AccountIds: null,
                StartDate: null,
                EndDate: null,
                AutoConfirmThreshold: 90);

            var result = await _mediator.Send(command);

            if (result.Success)
            {
                StatusMessage = $"Found {result.MatchesFound} matches: {result.AutoConfirmed} auto-confirmed, {result.PendingReview} pending review";
                // Reloads only after a successful run, picking up whatever is still pending at the
                // current MinimumConfidence.
                await LoadPendingMatchesAsync();
            }
            else
            {
                SetError(result.ErrorMessage ?? "Unknown error");
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to run matching: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Declared async void because it is assigned to an Action callback. No caller can await it, so
    /// every exception has to be caught inside.
    /// </summary>
    private async void ConfirmMatch(TransferMatchRowViewModel match)
    {
        try
        {
            // Identifies the match by its outgoing and incoming transaction pair from the row,
            // with no link ID.
            var result = await _mediator.Send(new ConfirmTransferMatchCommand(
                TransferLinkId: null,
                OutgoingTransactionId: match.OutgoingTransactionId,
                IncomingTransactionId: match.IncomingTransactionId));

            if (result.Success)
            {
                // The row is removed only on success. On failure it stays in the list with the
                // error shown, so it can be tried again.
                PendingMatches.Remove(match);
                ConfirmedCount++;
                StatusMessage = $"Confirmed transfer: {match.FormattedAmount}";
                OnPropertyChanged(nameof(HasPendingMatches));
                OnPropertyChanged(nameof(ShowEmptyState));
                _cacheInvalidationService?.InvalidateTransactions("TransferMatchConfirmed");
            }
            else
            {
                SetError(result.ErrorMessage ?? "Failed to confirm match");
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to confirm match: {ex.Message}");
        }
    }

    /// <summary>
    /// Sends nothing through the mediator. The row is removed from the list and counted, and no
    /// cache invalidation follows.
    /// </summary>
    private async void RejectMatch(TransferMatchRowViewModel match)
    {
        try
        {
            PendingMatches.Remove(match);
            RejectedCount++;
            StatusMessage = $"Rejected match for {match.FormattedAmount}";
            OnPropertyChanged(nameof(HasPendingMatches));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        catch (Exception ex)
        {
            SetError($"Failed to reject match: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ConfirmAllHighConfidenceAsync()
    {
        // ToList takes a snapshot, because the loop removes items from PendingMatches and
        // enumerating the live collection while it changes would throw. For example, confidences
        // 95, 90 and 85 select two rows.
        var highConfidenceMatches = PendingMatches.Where(m => m.Confidence >= 90).ToList();
        
        if (!highConfidenceMatches.Any())
        {
            StatusMessage = "No high-confidence matches to confirm";
            return;
        }

        IsLoading = true;
        var confirmed = 0;

        try
        {
            foreach (var match in highConfidenceMatches)
            {
                var result = await _mediator.Send(new ConfirmTransferMatchCommand(
                    TransferLinkId: null,
                    OutgoingTransactionId: match.OutgoingTransactionId,
                    IncomingTransactionId: match.IncomingTransactionId));

                // Failed confirmations are skipped without an error and their rows stay listed.
                // For example, if 3 rows are selected and 1 fails, the status reads "Confirmed 2".
                if (result.Success)
                {
                    PendingMatches.Remove(match);
                    confirmed++;
                }
            }

            ConfirmedCount += confirmed;
            StatusMessage = $"Confirmed {confirmed} high-confidence matches";
            OnPropertyChanged(nameof(HasPendingMatches));
            OnPropertyChanged(nameof(ShowEmptyState));

            // Invalidation runs only when at least one confirmation succeeded.
            if (confirmed > 0)
            {
                _cacheInvalidationService?.InvalidateTransactions("TransferBulkConfirmed");
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to confirm matches: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// The toolkit generates ClearErrorActionCommand from this method.
    /// </summary>
    [RelayCommand]
    private void ClearErrorAction()
    {
        ClearError();
    }
}

/// <summary>
/// Row view model for a transfer match in the pending list.
/// </summary>
public partial class TransferMatchRowViewModel : ObservableObject
{
    /// <summary>
    /// Every property reads from this DTO on demand. The row never raises change notifications for
    /// them, so its displayed values only change when it is rebuilt.
    /// </summary>
    private readonly TransferMatchSuggestionDto _dto;

    public TransferMatchRowViewModel(TransferMatchSuggestionDto dto)
    {
        _dto = dto;
    }

    /// <summary>
    /// Gets the outgoing transaction ID.
    /// </summary>
    public Guid OutgoingTransactionId => _dto.TransactionId;

    /// <summary>
    /// Gets the account ID for the outgoing transaction.
    /// </summary>
    public Guid OutgoingAccountId => _dto.AccountId;

    /// <summary>
    /// Gets the outgoing account name.
    /// </summary>
    public string OutgoingAccountName => _dto.AccountName;

    /// <summary>
    /// Gets the outgoing transaction date.
    /// </summary>
    public DateOnly OutgoingDate => _dto.Date;

    /// <summary>
    /// Gets the outgoing transaction amount.
    /// </summary>
    public decimal OutgoingAmount => _dto.Amount;

    /// <summary>
    /// Gets the outgoing transaction payee.
    /// </summary>
    public string? OutgoingPayee => _dto.PayeeName;

    // Incoming (matched) - from the suggested match
    public Guid IncomingTransactionId => _dto.SuggestedMatch?.TransactionId ?? Guid.Empty;
    /// <summary>
    /// When SuggestedMatch is null, the incoming fields fall back to Guid.Empty, "Unknown",
    /// DateOnly.MinValue, 0 and "". IncomingTransactionId also becomes Guid.Empty, which
    /// ConfirmMatch would send as it is.
    /// </summary>
    public Guid IncomingAccountId => _dto.SuggestedMatch?.AccountId ?? Guid.Empty;
    public string IncomingAccountName => _dto.SuggestedMatch?.AccountName ?? "Unknown";
    public DateOnly IncomingDate => _dto.SuggestedMatch?.Date ?? DateOnly.MinValue;
    public decimal IncomingAmount => _dto.SuggestedMatch?.Amount ?? 0;
    public string IncomingPayee => _dto.SuggestedMatch?.PayeeName ?? "";

    // Match info
    public int Confidence => _dto.Confidence ?? 0;
    public string MatchMethod => _dto.MatchMethod ?? "Unknown";
    public string MatchReason => _dto.MatchReason ?? "";

    // Computed display properties
    public string FormattedAmount => Math.Abs(OutgoingAmount).ToString("C");
    public string FormattedConfidence => $"{Confidence}%";
    /// <summary>
    /// A missing confidence counts as 0. The bands are 90 and above High, 70 to 89 Medium and below
    /// 70 Low; for example, 85 gives Medium and null gives Low. FormattedAmount drops the sign, so
    /// -250 shows as 250 in the current culture's currency format.
    /// </summary>
    public string ConfidenceClass => Confidence >= 90 ? "High" : Confidence >= 70 ? "Medium" : "Low";
    /// <summary>
    /// Equal dates show one date, for example "Mar 3". Otherwise a range is shown, such as "Mar 3 →
    /// Mar 5". A missing suggested match makes IncomingDate DateOnly.MinValue, so a range is shown.
    /// </summary>
    public string DateRange => OutgoingDate == IncomingDate 
        ? OutgoingDate.ToString("MMM d") 
        : $"{OutgoingDate:MMM d} → {IncomingDate:MMM d}";

    /// <summary>
    /// Action to invoke when user wants to confirm this match.
    /// </summary>
    public Action<TransferMatchRowViewModel>? OnConfirmRequested { get; set; }

    /// <summary>
    /// Action to invoke when user wants to reject this match.
    /// </summary>
    public Action<TransferMatchRowViewModel>? OnRejectRequested { get; set; }

    /// <summary>
    /// Generates ConfirmCommand. If no callback has been set, invoking it does nothing.
    /// </summary>
    [RelayCommand]
    private void Confirm()
    {
        OnConfirmRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Reject()
    {
        OnRejectRequested?.Invoke(this);
    }
}
