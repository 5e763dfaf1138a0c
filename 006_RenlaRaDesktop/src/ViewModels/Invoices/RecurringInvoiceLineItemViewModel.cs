/*
 * Wraps one recurring-invoice line item for UI binding: FromDto fills it from a
 * RecurringInvoiceLineItemDto, observable fields and derived display values back the view, and
 * ToCreateRequest or ToUpdateRequest turn it back into requests. Derived properties are recomputed
 * on every read, so NotifyPropertyChangedFor attributes and partial change hooks raise their
 * notifications when an input changes. Installment fields drive the status text, the renew banner
 * and whether the row can be added to a draft. The relay commands pass the row to callbacks that
 * the owner assigns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.RecurringInvoices.DTOs;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class RecurringInvoiceLineItemViewModel : ViewModelBase
{
    /// <summary>
    /// Depends only on InstallmentCount; a row with InstallmentTotal but no count is not treated as
    /// an installment.
    /// </summary>
    public bool IsInstallment => InstallmentCount.HasValue;

    /// <summary>
    /// With count 6 and billed 3, this reads "Installment 3 of 6 billed", or "Finished: 3 of 6
    /// billed" once IsInstallmentFinished is set; non-installment rows get an empty string.
    /// </summary>
    public string InstallmentStatusText => IsInstallment
        ? (IsInstallmentFinished
            ? $"Finished: {InstallmentBilledCount} of {InstallmentCount} billed"
            : $"Installment {InstallmentBilledCount} of {InstallmentCount} billed")
        : string.Empty;

    /// <summary>True when the user should see the renew-or-dismiss banner for this row.</summary>
    public bool ShowRenewActions => IsInstallmentFinished && !InstallmentWarningDismissed;

    /// <summary>True when a draft invoice can still have this installment appended.</summary>
    public bool CanAddToExistingDraft => IsInstallment && !IsInstallmentFinished && Id != Guid.Empty;

    /// <summary>
    /// These callbacks are not set by FromDto, so the owner must assign them after creating the row
    /// or the matching commands do nothing.
    /// </summary>
    public Action<RecurringInvoiceLineItemViewModel>? OnRenewRequested { get; set; }
    public Action<RecurringInvoiceLineItemViewModel>? OnDismissRequested { get; set; }

    public Action<RecurringInvoiceLineItemViewModel>? OnAddToDraftsRequested { get; set; }

    /// <summary>
    /// Each generated command, such as RenewCommand, passes this row to its callback and does
    /// nothing when no callback is assigned.
    /// </summary>
    [RelayCommand] private void Renew() => OnRenewRequested?.Invoke(this);
    [RelayCommand] private void Dismiss() => OnDismissRequested?.Invoke(this);
    [RelayCommand] private void AddToDrafts() => OnAddToDraftsRequested?.Invoke(this);
    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private decimal _quantity = 1m;
    
    /// <summary>
    /// Computed on each read, so Quantity and Rate hooks below must notify it.
    /// </summary>
    public decimal Amount => Quantity * Rate;

    /// <summary>
    /// With a blank UnitLabel, 2.5 shows as "2.5"; with "hour", 1 gives "1 hour" and 3 gives "3
    /// hours", since the plural is formed by appending "s".
    /// </summary>
    public string FormattedQuantity => string.IsNullOrWhiteSpace(UnitLabel)
        ? Quantity.ToString("G")
        : Quantity == 1 ? $"{Quantity} {UnitLabel}" : $"{Quantity} {UnitLabel}s";

    /// <summary>
    /// "C" formats with the current culture's currency settings.
    /// </summary>
    public string FormattedAmount => Amount.ToString("C");
    public string FormattedRate => Rate.ToString("C");

    public bool IsFromService => ServiceId.HasValue;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanAddToExistingDraft))] private Guid _id;
    [ObservableProperty] private int _lineNumber;
    [ObservableProperty] private Guid? _serviceId;
    [ObservableProperty] private string? _serviceName;
    [ObservableProperty] private string? _details;
    [ObservableProperty] private string? _unitLabel;
    [ObservableProperty] private decimal _rate;
    [ObservableProperty] private Guid? _categoryId;
    [ObservableProperty] private string? _categoryName;
    [ObservableProperty] private bool _isTaxable = true;
    [ObservableProperty] private bool _isSelected;
    /// <summary>
    /// Changing the total also refreshes the installment flag and status text.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsInstallment), nameof(InstallmentStatusText))] private decimal? _installmentTotal;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsInstallment), nameof(InstallmentStatusText), nameof(CanAddToExistingDraft))] private int? _installmentCount;
    [ObservableProperty] private bool _installmentAppendCounter = true;

    // ── Installment lifecycle ─────────────────────────────────────────────
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(InstallmentStatusText))] private int _installmentBilledCount;
    /// <summary>
    /// Finishing an installment hides add-to-draft and can show the renew banner unless it was
    /// dismissed.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(InstallmentStatusText), nameof(ShowRenewActions), nameof(CanAddToExistingDraft))] private bool _isInstallmentFinished;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ShowRenewActions))] private bool _installmentWarningDismissed;

    public Action<RecurringInvoiceLineItemViewModel>? OnEditRequested { get; set; }
    public Action<RecurringInvoiceLineItemViewModel>? OnDeleteRequested { get; set; }

    /// <summary>
    /// These hooks exist because Amount and the formatted texts are computed, so bindings would go
    /// stale without these explicit notifications.
    /// </summary>
    partial void OnQuantityChanged(decimal value) { OnPropertyChanged(nameof(Amount)); OnPropertyChanged(nameof(FormattedAmount)); OnPropertyChanged(nameof(FormattedQuantity)); }
    partial void OnUnitLabelChanged(string? value) { OnPropertyChanged(nameof(FormattedQuantity)); }
    partial void OnRateChanged(decimal value) { OnPropertyChanged(nameof(Amount)); OnPropertyChanged(nameof(FormattedAmount)); OnPropertyChanged(nameof(FormattedRate)); }

    /// <summary>
    /// The properties are set through their generated setters, so the change hooks run during
    /// construction; the Id and lifecycle fields are copied as stored.
    /// </summary>
    public static RecurringInvoiceLineItemViewModel FromDto(RecurringInvoiceLineItemDto dto) => new()
    {
        Id = dto.Id,
        LineNumber = dto.LineNumber,
        ServiceId = dto.ServiceId,
        ServiceName = dto.ServiceName,
        Description = dto.Description,
        Details = dto.Details,
        Quantity = dto.Quantity,
        UnitLabel = dto.UnitLabel,
        Rate = dto.Rate,
        CategoryId = dto.CategoryId,
        CategoryName = dto.CategoryName,
        IsTaxable = dto.IsTaxable,
        InstallmentTotal = dto.InstallmentTotal,
        InstallmentCount = dto.InstallmentCount,
        InstallmentAppendCounter = dto.InstallmentAppendCounter,
        InstallmentBilledCount = dto.InstallmentBilledCount,
        IsInstallmentFinished = dto.IsInstallmentFinished,
        InstallmentWarningDismissed = dto.InstallmentWarningDismissed,
    };
    /// <summary>
    /// The update request omits Id, LineNumber, ServiceId and the billed, finished and dismissed
    /// lifecycle state, so edits here cannot change them.
    /// </summary>
    public UpdateRecurringInvoiceLineItemRequest ToUpdateRequest() => new()
    {
        Description = Description,
        Details = Details,
        Quantity = Quantity,
        UnitLabel = UnitLabel,
        Rate = Rate,
        CategoryId = CategoryId,
        IsTaxable = IsTaxable,
        InstallmentTotal = InstallmentTotal,
        InstallmentCount = InstallmentCount,
        InstallmentAppendCounter = InstallmentAppendCounter,
    };

    /// <summary>
    /// Unlike the update request, this carries ServiceId; Id, LineNumber and the lifecycle fields
    /// are left out.
    /// </summary>
    public CreateRecurringInvoiceLineItemRequest ToCreateRequest() => new()
    {
        ServiceId = ServiceId,
        Description = Description,
        Details = Details,
        Quantity = Quantity,
        UnitLabel = UnitLabel,
        Rate = Rate,
        CategoryId = CategoryId,
        IsTaxable = IsTaxable,
        InstallmentTotal = InstallmentTotal,
        InstallmentCount = InstallmentCount,
        InstallmentAppendCounter = InstallmentAppendCounter,
    };
}
