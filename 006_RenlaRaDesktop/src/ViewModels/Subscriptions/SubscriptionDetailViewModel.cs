/*
 * Turns a detected-subscription DTO into display values that the constructor computes once. None
 * of these values raise change notifications afterwards. Commands forward the subscription's Id to
 * callbacks that the creator supplies through init. Confirm awaits its callback and then always
 * closes. Dismiss, Deactivate and Reactivate close only when they have no callback, which leaves
 * closing to the callback when one is set.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Subscriptions.DTOs;

namespace RenlaRa.Desktop.ViewModels.Subscriptions;

public partial class SubscriptionDetailViewModel : ObservableObject
{
    public Guid Id { get; }
    public string PayeeName { get; }
    public string RawPayeeName { get; }
    public string AccountName { get; }
    public string AmountFormatted { get; }
    public string FrequencyLabel { get; }
    public string MonthlyEquivalentFormatted { get; }
    public string StatusLabel { get; }
    public string CategoryName { get; }
    public string NextDueFormatted { get; }
    public bool IsOverdue { get; }
    public bool IsBusiness { get; }
    public bool IsVariableAmount { get; }
    public int OccurrenceCount { get; }
    public decimal ConfidenceScore { get; }
    public string ConfidenceLevel { get; }
    public string FirstSeenFormatted { get; }
    public string LastSeenFormatted { get; }
    public int DaysUntilNext { get; }
    public bool IsPendingReview { get; }
    public bool IsActive { get; }
    public bool IsInactive { get; }
    public bool ShowRawPayee { get; }
    public string ConfidencePercentFormatted { get; }

    /// <summary>
    /// These callbacks are init-only, so they must be set in the object initializer. A null
    /// callback makes its command fall back to closing; a null OnClose makes closing do nothing.
    /// </summary>
    public Action? OnClose { get; init; }
    public Func<Guid, Task>? OnConfirm { get; init; }
    public Func<Guid, Task>? OnDismiss { get; init; }
    public Func<Guid, Task>? OnDeactivate { get; init; }
    public Func<Guid, Task>? OnReactivate { get; init; }

    public SubscriptionDetailViewModel(DetectedSubscriptionDto dto)
    {
        Id = dto.Id;
        PayeeName = dto.PayeeName;
        RawPayeeName = dto.RawPayeeName;
        AccountName = dto.AccountName;
        // A variable amount gets a leading tilde, so "$12.00" shows as "~$12.00".
        AmountFormatted = dto.IsVariableAmount
            ? $"~{dto.AmountFormatted}"
            : dto.AmountFormatted;
        FrequencyLabel = dto.FrequencyLabel;
        MonthlyEquivalentFormatted = dto.MonthlyEquivalentFormatted;
        StatusLabel = dto.StatusLabel;
        CategoryName = dto.CategoryName;
        IsOverdue = dto.IsOverdue;
        IsBusiness = dto.IsBusiness;
        IsVariableAmount = dto.IsVariableAmount;
        OccurrenceCount = dto.OccurrenceCount;
        ConfidenceScore = dto.ConfidenceScore;
        ConfidenceLevel = dto.ConfidenceLevel;
        DaysUntilNext = dto.DaysUntilNext;
        // These flags use exact, case-sensitive matches on the status label. Any other label
        // leaves all three false.
        IsPendingReview = dto.StatusLabel == "Pending Review";
        IsActive = dto.StatusLabel == "Active";
        IsInactive = dto.StatusLabel == "Inactive";
        // The raw payee shows only when it exists and differs from the cleaned payee name.
        ShowRawPayee = dto.RawPayeeName != null && dto.RawPayeeName != dto.PayeeName;
        // P0 multiplies by 100 and rounds to a whole percent, so 0.873 shows as 87 percent. The
        // sign placement follows the current culture.
        ConfidencePercentFormatted = $"{dto.ConfidenceScore:P0}";
        // An overdue subscription shows "Overdue" in place of the date. Month names follow the
        // current culture.
        NextDueFormatted = dto.IsOverdue ? "Overdue" : dto.NextExpectedDate.ToString("MMM d, yyyy");
        FirstSeenFormatted = dto.FirstSeenDate.ToString("MMM d, yyyy");
        LastSeenFormatted = dto.LastSeenDate.ToString("MMM d, yyyy");
    }

    [RelayCommand]
    private void Close()
    {
        OnClose?.Invoke();
    }

    [RelayCommand]
    private async Task ConfirmAsync()
    {
        // If the callback throws, the awaited exception skips the close that follows.
        if (OnConfirm != null)
            await OnConfirm(Id);
        OnClose?.Invoke();
    }

    [RelayCommand]
    private async Task DismissAsync()
    {
        // Unlike Confirm, this command does not close after running the callback, so the callback
        // must handle closing if needed.
        if (OnDismiss != null)
            await OnDismiss(Id);
        else
            OnClose?.Invoke();
    }

    [RelayCommand]
    private async Task DeactivateAsync()
    {
        if (OnDeactivate != null)
            await OnDeactivate(Id);
        else
            OnClose?.Invoke();
    }

    [RelayCommand]
    private async Task ReactivateAsync()
    {
        if (OnReactivate != null)
            await OnReactivate(Id);
        else
            OnClose?.Invoke();
    }
}
