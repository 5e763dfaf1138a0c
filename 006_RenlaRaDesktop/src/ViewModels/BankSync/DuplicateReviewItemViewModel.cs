using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Banking.Commands;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>View model for a single duplicate item in the review.</summary>
public partial class DuplicateReviewItemViewModel : ObservableObject
{
    /// <summary>Source external transaction identifier.</summary>
    public string ExternalTransactionId { get; }

    /// <summary>Existing transaction identifier.</summary>
    public Guid ExistingTransactionId { get; }

    /// <summary>Incoming transaction date.</summary>
    public DateOnly IncomingDate { get; }

    /// <summary>Incoming transaction amount.</summary>
    public decimal IncomingAmount { get; }

    /// <summary>Incoming transaction payee.</summary>
    public string IncomingPayee { get; }

    /// <summary>Incoming transaction memo.</summary>
    public string IncomingMemo { get; }

    /// <summary>Existing transaction date.</summary>
    public DateOnly ExistingDate { get; }

    /// <summary>Existing transaction amount.</summary>
    public decimal ExistingAmount { get; }

    /// <summary>Existing transaction payee.</summary>
    public string ExistingPayee { get; }

    /// <summary>Existing transaction memo.</summary>
    public string ExistingMemo { get; }

    /// <summary>Match confidence percentage.</summary>
    public int ConfidencePercent { get; }

    /// <summary>Name of the matching algorithm.</summary>
    public string MatchType { get; }

    /// <summary>Human-readable reasons for the match.</summary>
    public IReadOnlyList<string> MatchReasons { get; }

    /// <summary>User's selected action.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLinkSelected))]
    [NotifyPropertyChangedFor(nameof(IsKeepBothSelected))]
    private DuplicateAction _action;

    /// <summary>Whether the Link action is selected.</summary>
    public bool IsLinkSelected => Action == DuplicateAction.Link;

    /// <summary>Whether the Keep Both action is selected.</summary>
    public bool IsKeepBothSelected => Action == DuplicateAction.KeepBoth;

    /// <summary>Formatted incoming date string.</summary>
    public string IncomingDateText => IncomingDate.ToString("MM/dd");

    /// <summary>Formatted existing date string.</summary>
    public string ExistingDateText => ExistingDate.ToString("MM/dd");

    /// <summary>Formatted incoming amount string.</summary>
    public string IncomingAmountText => IncomingAmount.ToString("C");

    /// <summary>Formatted existing amount string.</summary>
    public string ExistingAmountText => ExistingAmount.ToString("C");

    /// <summary>Confidence as a percentage text.</summary>
    public string ConfidenceText => $"{ConfidencePercent}%";

    /// <summary>Confidence level text for visual indicator.</summary>
    public string ConfidenceLevel
    {
        // Computed from a value fixed in the constructor, so it needs no change notification.
        get
        {
            // Arms are checked top to bottom, so 90 gives "High", not "Medium". The 85 boundary
            // matches the auto-link threshold in the dialog, so every item shown as High or
            // VeryHigh starts as Link.
            return ConfidencePercent switch
            {
                >= 95 => "VeryHigh",
                >= 85 => "High",
                >= 75 => "Medium",
                _ => "Low"
            };
        }
    }

    /// <summary>Creates a review item view model from a DuplicateReviewItem.</summary>
    public DuplicateReviewItemViewModel(DuplicateReviewItem item)
    {
        // Every field is copied once here and exposed read-only; only Action can change after
        // construction.
        ExternalTransactionId = item.ExternalTransactionId;
        ExistingTransactionId = item.ExistingTransactionId;
        IncomingDate = item.IncomingDate;
        IncomingAmount = item.IncomingAmount;
        IncomingPayee = item.IncomingPayee;
        IncomingMemo = item.IncomingMemo;
        ExistingDate = item.ExistingDate;
        ExistingAmount = item.ExistingAmount;
        ExistingPayee = item.ExistingPayee;
        ExistingMemo = item.ExistingMemo;
        ConfidencePercent = item.ConfidencePercent;
        MatchType = item.MatchType;
        // The list reference is shared with the source item, not copied.
        MatchReasons = item.MatchReasons;
    }

    /// <summary>
    /// Setting Action raises IsLinkSelected and IsKeepBothSelected, which keeps a pair of toggle
    /// buttons in step.
    /// </summary>
    [RelayCommand]
    private void SelectLink() => Action = DuplicateAction.Link;

    /// <summary>
    /// Choosing Keep Both sets IsLinkSelected to false through the same notifications, so the two
    /// choices never both show as selected.
    /// </summary>
    [RelayCommand]
    private void SelectKeepBoth() => Action = DuplicateAction.KeepBoth;
}
