/*
 * Runs a four-phase wizard (intro, auto-matching, user decisions, summary) that pairs Amazon
 * orders with bank transactions through mediator requests. InitializeAsync loads the intro counts.
 * StartAsync can run a bulk auto-match, then puts every order still in ReviewRequired status into
 * _decisionQueue. LoadNextDecisionAsync shows the order at the head of the queue with its
 * candidates. Each user command acts on that head, dequeues it, and calls LoadNextDecisionAsync
 * again until the queue is empty and the phase becomes Summary.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Commands;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Queries;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Desktop.ViewModels.Amazon;

public partial class AmazonMatchingAssistantViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly ILogger<AmazonMatchingAssistantViewModel> _logger;
    /// <summary>
    /// Created anew by each StartAsync; the decision commands reuse its token, and Stop, GoBack and
    /// Close cancel it.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// While deciding, the head of the queue is always CurrentOrder. Commands dequeue it only after
    /// their requests succeed, so a failed save leaves the same order on screen.
    /// </summary>
    private readonly Queue<AmazonOrderSummaryDto> _decisionQueue = new();

    /// <summary>
    /// The generated setter raises change notifications for all four IsIn flags, so bound views
    /// switch panels whenever the phase changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsInIntroPhase))]
    [NotifyPropertyChangedFor(nameof(IsInAutoMatchingPhase))]
    [NotifyPropertyChangedFor(nameof(IsInUserDecisionsPhase))]
    [NotifyPropertyChangedFor(nameof(IsInSummaryPhase))]
    private AmazonAssistantPhase _currentPhase = AmazonAssistantPhase.Intro;

    // Intro phase
    [ObservableProperty] private int _totalUnmatchedOrders;
    [ObservableProperty] private int _totalAmazonTransactions;
    [ObservableProperty] private int _ordersNeedingReview;
    [ObservableProperty] private bool _autoApplyHighConfidence = true;
    [ObservableProperty] private bool _autoCreateSplits = true;
    /// <summary>
    /// Percentage passed as MinimumConfidence to the auto-match command.
    /// </summary>
    [ObservableProperty] private int _minimumConfidenceThreshold = 85;

    // Auto-matching progress
    [ObservableProperty] private int _progressCurrent;
    [ObservableProperty] private int _progressTotal;
    [ObservableProperty] private double _progressPercentage;
    [ObservableProperty] private string _currentOrderDescription = string.Empty;
    [ObservableProperty] private int _autoMatchedCount;
    [ObservableProperty] private int _needsReviewCount;
    [ObservableProperty] private int _noMatchCount;

    // User decisions phase
    [ObservableProperty] private AmazonOrderSummaryDto? _currentOrder;
    [ObservableProperty] private ObservableCollection<AmazonOrderItemDisplayDto> _currentOrderItems = new();
    [ObservableProperty] private ObservableCollection<AmazonOrderMatchCandidateDto> _matchCandidates = new();
    [ObservableProperty] private AmazonOrderMatchCandidateDto? _selectedCandidate;
    [ObservableProperty] private int _decisionQueuePosition;
    [ObservableProperty] private int _decisionQueueTotal;

    // Summary phase
    [ObservableProperty] private int _userConfirmedCount;
    [ObservableProperty] private int _skippedCount;
    [ObservableProperty] private int _splitsCreatedCount;
    [ObservableProperty] private int _dismissedCount;

    public event EventHandler? CloseRequested;

    public bool IsInIntroPhase => CurrentPhase == AmazonAssistantPhase.Intro;
    public bool IsInAutoMatchingPhase => CurrentPhase == AmazonAssistantPhase.AutoMatching;
    public bool IsInUserDecisionsPhase => CurrentPhase == AmazonAssistantPhase.UserDecisions;
    public bool IsInSummaryPhase => CurrentPhase == AmazonAssistantPhase.Summary;

    /// <summary>
    /// These are computed properties, so the code raises their change notifications by hand
    /// whenever MatchCandidates, SelectedCandidate or the intro counts change.
    /// </summary>
    public bool HasCandidates => MatchCandidates.Count > 0;
    public bool CanAcceptMatch => SelectedCandidate is not null;
    public bool CanStart => TotalUnmatchedOrders > 0 || OrdersNeedingReview > 0;
    public bool CanStop => CurrentPhase == AmazonAssistantPhase.AutoMatching;

    /// <summary>
    /// Fills the intro counts with sample numbers and leaves _mediator null. Every member that
    /// sends a mediator request then returns early.
    /// </summary>
    public AmazonMatchingAssistantViewModel()
    {
        TotalUnmatchedOrders = 12;
        TotalAmazonTransactions = 45;
        OrdersNeedingReview = 3;
    }

    public AmazonMatchingAssistantViewModel(
        IMediator mediator,
        ILogger<AmazonMatchingAssistantViewModel> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    partial void OnSelectedCandidateChanged(AmazonOrderMatchCandidateDto? value)
    {
        OnPropertyChanged(nameof(CanAcceptMatch));
    }

    public async Task InitializeAsync(CancellationToken ct = default)
    {
        if (_mediator is null) return;
        try
        {
            IsLoading = true;
            ClearError();
            // CanStart depends on two of these counts, so it is notified explicitly after both are
            // set.
            var summary = await _mediator.Send(new GetAmazonSyncSummaryQuery(), ct);
            TotalUnmatchedOrders = summary.UnmatchedCount;
            OrdersNeedingReview = summary.NeedsReviewCount;
            TotalAmazonTransactions = summary.TotalOrders;
            OnPropertyChanged(nameof(CanStart));
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to initialize Amazon Matching Assistant");
            SetError("Failed to load data: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task StartAsync()
    {
        if (_mediator is null) return;

        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        try
        {
            CurrentPhase = AmazonAssistantPhase.AutoMatching;
            AutoMatchedCount = 0;
            NeedsReviewCount = 0;
            NoMatchCount = 0;
            ProgressCurrent = 0;

            // ProgressTotal keeps this first count even after the list is fetched again below.
            var orders = await _mediator.Send(new GetOrdersNeedingMatchingQuery(), ct);
            ProgressTotal = orders.Count;

            // Auto-match runs once for all orders, and the list is then fetched again so the queue
            // reflects statuses after auto-matching. ProgressPercentage jumps from 0 to 50 and is
            // not advanced further here.
            if (AutoApplyHighConfidence && orders.Count > 0)
            {
                CurrentOrderDescription = "Running auto-match...";
                ProgressPercentage = 0;
                var result = await _mediator.Send(new AutoMatchAmazonOrdersCommand
                {
                    MinimumConfidence = MinimumConfidenceThreshold
                }, ct);
                AutoMatchedCount = result.MatchedCount;
                ProgressPercentage = 50;
                orders = await _mediator.Send(new GetOrdersNeedingMatchingQuery(), ct);
            }

            _decisionQueue.Clear();
            // Only orders in ReviewRequired status get a decision step. Orders in any other status
            // are neither queued nor counted here.
            var needsReview = orders.Where(o => o.MatchStatus == AmazonMatchStatus.ReviewRequired).ToList();
            foreach (var o in needsReview) _decisionQueue.Enqueue(o);
            DecisionQueueTotal = _decisionQueue.Count;
            // NeedsReviewCount is fixed at the starting queue length; orders later skipped for
            // lack of candidates raise NoMatchCount instead.
            NeedsReviewCount = DecisionQueueTotal;

            if (_decisionQueue.Count > 0)
            {
                CurrentPhase = AmazonAssistantPhase.UserDecisions;
                await LoadNextDecisionAsync(ct);
            }
            else
            {
                CurrentPhase = AmazonAssistantPhase.Summary;
            }
        }
        catch (OperationCanceledException)
        {
            _logger?.LogInformation("Amazon matching assistant was cancelled");
            CurrentPhase = AmazonAssistantPhase.Summary;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error during Amazon matching");
            SetError("Matching failed: " + ex.Message);
            CurrentPhase = AmazonAssistantPhase.Summary;
        }
    }

    private async Task LoadNextDecisionAsync(CancellationToken ct)
    {
        if (_mediator is null) return;

        // Loops instead of returning so that orders without usable candidates are passed over
        // without user input.
        while (_decisionQueue.Count > 0)
        {
            CurrentOrder = _decisionQueue.Peek();
            // One-based position, e.g. total 5 with 3 left in the queue gives position 3.
            DecisionQueuePosition = DecisionQueueTotal - _decisionQueue.Count + 1;
            SelectedCandidate = null;

            try
            {
                var result = await _mediator.Send(
                    new GetAmazonOrderMatchCandidatesQuery { OrderId = CurrentOrder.Id }, ct);

                var orderAmount = CurrentOrder.GrandTotal;
                // Keeps candidates within 0.02 of the order total, e.g. order 49.99 keeps a 50.01
                // candidate (difference 0.02) and drops 50.02 (difference 0.03).
                var tolerance = 0.02m;
                var filteredCandidates = result.Candidates
                    .Where(c => Math.Abs(c.Amount - orderAmount) <= tolerance)
                    .ToList();

                if (filteredCandidates.Count == 0)
                {
                    _logger?.LogDebug(
                        "Skipping order {OrderId} ({Amount:C}) — no candidates within $0.02",
                        CurrentOrder.OrderId,
                        orderAmount);
                    // No command is sent for such an order; it is only counted and removed from
                    // the queue.
                    NoMatchCount++;
                    _decisionQueue.Dequeue();
                    continue;
                }

                // Assigning a new collection raises MatchCandidates' own notification;
                // HasCandidates is raised separately below.
                MatchCandidates = new ObservableCollection<AmazonOrderMatchCandidateDto>(filteredCandidates);

                // BestMatch is preselected only when it is among the filtered candidates, so Accept
                // always submits a transaction from the visible list.
                if (result.BestMatch is not null)
                    SelectedCandidate = filteredCandidates.FirstOrDefault(c => c.TransactionId == result.BestMatch.TransactionId);

                CurrentOrderItems.Clear();
                OnPropertyChanged(nameof(HasCandidates));
                OnPropertyChanged(nameof(CanAcceptMatch));
                // Leaves the order at the head of the queue until Accept, Skip, Dismiss or
                // NoTransactionFound removes it.
                return;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return;
            }
            catch (Exception ex)
            {
                // A failed candidate load counts the order as no match and moves on to the next
                // one.
                _logger?.LogError(ex, "Failed to load match candidates for order {OrderId}", CurrentOrder.OrderId);
                _decisionQueue.Dequeue();
                NoMatchCount++;
            }
        }

        // Reached only once the queue is drained, whether by user actions or by automatic skips.
        CurrentPhase = AmazonAssistantPhase.Summary;
    }

    [RelayCommand]
    private async Task AcceptMatchAsync()
    {
        if (_mediator is null || CurrentOrder is null || SelectedCandidate is null) return;

        // Uses the current run's token so that Stop or Close also cancels an in-flight save.
        var ct = _cts?.Token ?? CancellationToken.None;
        try
        {
            // The match is sent before the splits. If split creation throws, the match request has
            // already gone out, but the order stays at the head of the queue and no counter
            // changes.
            await _mediator.Send(new MatchAmazonOrderCommand
            {
                OrderId = CurrentOrder.Id,
                TransactionId = SelectedCandidate.TransactionId,
                Confidence = SelectedCandidate.Score
            }, ct);

            if (AutoCreateSplits)
            {
                await _mediator.Send(new CreateAmazonOrderSplitsCommand
                {
                    OrderId = CurrentOrder.Id
                }, ct);
                SplitsCreatedCount++;
            }

            // Counters and the dequeue happen only after every request has succeeded.
            UserConfirmedCount++;
            _decisionQueue.Dequeue();
            await LoadNextDecisionAsync(ct);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to accept match for order {OrderId}", CurrentOrder.OrderId);
            SetError("Failed to save match: " + ex.Message);
        }
    }

    [RelayCommand]
    private async Task SkipAsync()
    {
        // Sends no request; the order keeps its status and is counted only as skipped.
        if (CurrentOrder is null) return;
        SkippedCount++;
        _decisionQueue.Dequeue();
        await LoadNextDecisionAsync(_cts?.Token ?? CancellationToken.None);
    }

    [RelayCommand]
    private async Task DismissOrderAsync()
    {
        if (_mediator is null || CurrentOrder is null) return;

        var ct = _cts?.Token ?? CancellationToken.None;
        try
        {
            // Sends the same command as NoTransactionFoundAsync but with a different Reason; a
            // success here raises DismissedCount rather than NoMatchCount.
            await _mediator.Send(new DismissAmazonOrderCommand
            {
                OrderId = CurrentOrder.Id,
                Reason = "User dismissed - no matching transaction"
            }, ct);
            DismissedCount++;
            _decisionQueue.Dequeue();
            await LoadNextDecisionAsync(ct);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to dismiss order {OrderId}", CurrentOrder.OrderId);
            SetError("Failed to dismiss: " + ex.Message);
        }
    }

    [RelayCommand]
    private async Task NoTransactionFoundAsync()
    {
        if (_mediator is null || CurrentOrder is null) return;

        var ct = _cts?.Token ?? CancellationToken.None;
        try
        {
            // On success, counted under NoMatchCount together with orders that were skipped
            // automatically for lack of candidates.
            await _mediator.Send(new DismissAmazonOrderCommand
            {
                OrderId = CurrentOrder.Id,
                Reason = "No transaction found in bank data"
            }, ct);
            NoMatchCount++;
            _decisionQueue.Dequeue();
            await LoadNextDecisionAsync(ct);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to mark order {OrderId} as no transaction", CurrentOrder.OrderId);
            SetError("Failed to save: " + ex.Message);
        }
    }

    [RelayCommand]
    private void SelectCandidate(AmazonOrderMatchCandidateDto candidate)
    {
        // The selection decides which transaction AcceptMatchAsync submits.
        SelectedCandidate = candidate;
        OnPropertyChanged(nameof(CanAcceptMatch));
    }

    [RelayCommand]
    private void Stop()
    {
        // If StartAsync is still running, its cancellation catch also moves the phase to Summary.
        _cts?.Cancel();
        CurrentPhase = AmazonAssistantPhase.Summary;
    }

    [RelayCommand]
    private async Task GoBackAsync()
    {
        _cts?.Cancel();
        // InitializeAsync runs without a token and refreshes the intro counts for a new start.
        CurrentPhase = AmazonAssistantPhase.Intro;
        await InitializeAsync();
    }

    [RelayCommand]
    private void Close()
    {
        _cts?.Cancel();
        // Cancels pending work first, then notifies subscribers that the assistant should close.
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
