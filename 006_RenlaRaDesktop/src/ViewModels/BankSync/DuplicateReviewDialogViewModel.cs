using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Commands;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>View model for the duplicate detection review dialog.</summary>
public partial class DuplicateReviewDialogViewModel : ObservableObject
{
    /// <summary>The account name being imported to.</summary>
    [ObservableProperty] private string _accountName = string.Empty;

    /// <summary>Duplicate items to review.</summary>
    public ObservableCollection<DuplicateReviewItemViewModel> Items { get; } = [];

    /// <summary>Whether to auto-link all high confidence matches.</summary>
    [ObservableProperty] private bool _linkAllHighConfidence = true;

    /// <summary>Number of high confidence matches (>=85%).</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AutoLinkSummary))]
    private int _highConfidenceCount;

    /// <summary>Whether decisions are being applied.</summary>
    [ObservableProperty] private bool _isApplying;

    /// <summary>Callback invoked with user decisions.</summary>
    public Action<IReadOnlyList<DuplicateReviewDecision>>? OnApply { get; set; }

    /// <summary>Callback invoked when the user cancels.</summary>
    public Action? OnCancelled { get; set; }

    /// <summary>Initializes the dialog with duplicate review items.</summary>
    public void Initialize(IReadOnlyList<DuplicateReviewItem> reviewItems)
    {
        // Initialize can run more than once; clearing first stops a second call from appending to
        // the previous list.
        Items.Clear();
        var highConfidenceCount = 0;

        // Sort by confidence descending
        foreach (var item in reviewItems.OrderByDescending(i => i.ConfidencePercent))
        {
            // Items below 85 keep whatever default Action the item view model starts with; only
            // this branch sets Link.
            var vm = new DuplicateReviewItemViewModel(item);
            // Default high confidence matches to Link
            if (item.ConfidencePercent >= 85)
            {
                vm.Action = DuplicateAction.Link;
                // Counted here rather than from Items so the summary reflects the defaults set at
                // load, not later user choices.
                highConfidenceCount++;
            }
            Items.Add(vm);
        }

        // Setting this raises AutoLinkSummary as well, through NotifyPropertyChangedFor.
        HighConfidenceCount = highConfidenceCount;
        // HasItems and TotalCount are computed from Items and raise no change events of their own,
        // so they are announced by hand.
        OnPropertyChanged(nameof(HasItems));
        OnPropertyChanged(nameof(TotalCount));
    }

    /// <summary>Whether there are any items to review.</summary>
    public bool HasItems => Items.Count > 0;

    /// <summary>Text summarizing auto-linking behavior.</summary>
    public string AutoLinkSummary => HighConfidenceCount > 0
        ? $"{HighConfidenceCount} high-confidence match{(HighConfidenceCount == 1 ? "" : "es")} auto-linked"
        : "No high-confidence matches";

    /// <summary>Total number of duplicates found.</summary>
    public int TotalCount => Items.Count;

    [RelayCommand]
    private void LinkAll()
    {
        foreach (var item in Items)
        {
            item.Action = DuplicateAction.Link;
        }
    }

    [RelayCommand]
    private void KeepAll()
    {
        foreach (var item in Items)
        {
            item.Action = DuplicateAction.KeepBoth;
        }
    }

    [RelayCommand]
    private void Apply()
    {
        // Guards against a second Apply while one is still running, for example a re-entrant call
        // from the callback.
        if (IsApplying)
            return;

        IsApplying = true;
        try
        {
            // ToList takes a snapshot, so the callback gets a fixed list even if Items changes
            // afterwards.
            var decisions = Items.Select(item => new DuplicateReviewDecision(
                item.ExternalTransactionId,
                item.ExistingTransactionId,
                item.Action)).ToList();

            // With no OnApply set, the decisions are built and then discarded.
            OnApply?.Invoke(decisions);
        }
        finally
        {
            // Runs even if the callback throws, so the dialog is not left stuck in the applying
            // state.
            IsApplying = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // With no OnCancelled set, cancelling does nothing.
        OnCancelled?.Invoke();
    }
}
