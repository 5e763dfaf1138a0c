/*
 * Holds one subscription row for display. Identity and review flags are fixed at creation through
 * init properties, while observable fields raise change notifications so a bound view refreshes
 * when they are set. Formatted strings sit beside raw values such as MonthlyEquivalent, and this
 * class derives neither from the other.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Subscriptions;

public partial class SubscriptionRowViewModel : ObservableObject
{
    public Guid Id { get; init; }
    public string RawPayeeName { get; init; } = string.Empty;
    public bool IsPayeeUserEdited { get; init; }
    public bool IsPendingReview { get; init; }
    /// <summary>
    /// Unless set at initialization, every row reports "Medium".
    /// </summary>
    public string ConfidenceLevel { get; init; } = "Medium";

    [ObservableProperty]
    private string _payeeName = string.Empty;

    [ObservableProperty]
    private string _accountName = string.Empty;

    [ObservableProperty]
    private string _amountFormatted = string.Empty;

    [ObservableProperty]
    private bool _isVariableAmount;

    [ObservableProperty]
    private bool _isBusiness;

    [ObservableProperty]
    private string _frequencyLabel = string.Empty;

    [ObservableProperty]
    private string? _categoryName;

    [ObservableProperty]
    private int _occurrenceCount;

    [ObservableProperty]
    private decimal _confidenceScore;

    [ObservableProperty]
    private decimal _monthlyEquivalent;

    [ObservableProperty]
    private string _monthlyEquivalentFormatted = string.Empty;

    [ObservableProperty]
    private string _nextDueFormatted = string.Empty;

    [ObservableProperty]
    private bool _isOverdue;

    [ObservableProperty]
    private int _daysUntilNext;

    [ObservableProperty]
    private string _statusLabel = string.Empty;

    /// <summary>
    /// Holds a resource key name rather than a colour value, and starts as the success brush until
    /// assigned.
    /// </summary>
    [ObservableProperty]
    private string _statusColor = "SemanticSuccessBrush";
}
