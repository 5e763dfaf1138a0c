/*
 * Edits the installment terms of a recurring invoice line item: Load copies them from the line
 * item, the bound properties change as the user edits, and ApplyTo writes them back. The preview,
 * example and counter label texts are derived values, refreshed through the change notifications
 * declared on their source fields. Validation runs only while installments are enabled. Terms
 * become read-only once an installment has been billed, until BeginRenew unlocks them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class InstallmentSettingsViewModel : ViewModelBase
{
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PreviewText), nameof(ExampleText))] private bool _isEnabled;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PreviewText))] private decimal _total;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(PreviewText), nameof(ExampleText), nameof(CounterLabel))] private decimal _count = 12;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ExampleText))] private bool _appendCounter = true;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ExampleText))] private string _description = string.Empty;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditTerms))] private bool _isTermsLocked;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanToggle))] private bool _isExistingInstallment;
    [ObservableProperty] private bool _isRenewMode;

    public bool CanEditTerms => !IsTermsLocked;
    public bool CanToggle => !IsExistingInstallment;

    public string CounterLabel => $"Add \"(1 of {DisplayCount})\" to the invoice text";

    public string PreviewText
    {
        get
        {
            // Returns empty while the terms are invalid, so Split is only reached with a positive
            // total and a whole count from 1 to 999.
            if (!IsEnabled || ValidateTerms() is not null)
            {
                return string.Empty;
            }

            var (first, last) = InstallmentPlan.Split(Total, (int)Count);
            return first == last ? $"{first:C} a month" : $"{first:C} a month, last month {last:C}";
        }
    }

    public string ExampleText
    {
        get
        {
            var description = string.IsNullOrWhiteSpace(Description) ? "Description" : Description.Trim();
            return AppendCounter ? $"{description} (1 of {DisplayCount})" : description;
        }
    }

    /// <summary>
    /// Falls back to 12 while Count is below 1 or fractional, so 0 or 2.5 both show 12 and the
    /// labels stay readable during invalid edits.
    /// </summary>
    private int DisplayCount => Count is >= 1 and var count && count == decimal.Truncate(count) ? (int)count : 12;

    public string? Validate() => IsEnabled ? ValidateTerms() : null;

    public void Load(RecurringInvoiceLineItemViewModel lineItem)
    {
        IsExistingInstallment = lineItem.IsInstallment;
        IsEnabled = lineItem.IsInstallment;
        Description = lineItem.Description;
        // For a non-installment item, total, count, counter flag and lock keep their current
        // values.
        if (!lineItem.IsInstallment)
        {
            return;
        }

        Total = lineItem.InstallmentTotal ?? 0m;
        Count = lineItem.InstallmentCount ?? 12;
        AppendCounter = lineItem.InstallmentAppendCounter;
        // Once any installment has been billed, the terms can no longer be edited.
        IsTermsLocked = lineItem.InstallmentBilledCount > 0;
    }

    public void BeginRenew()
    {
        IsRenewMode = true;
        IsTermsLocked = false;
    }

    public void ApplyTo(RecurringInvoiceLineItemViewModel lineItem)
    {
        // Only total and count are cleared; AppendCounter is left as it was.
        if (!IsEnabled)
        {
            lineItem.InstallmentTotal = null;
            lineItem.InstallmentCount = null;
            return;
        }

        lineItem.InstallmentTotal = Total;
        lineItem.InstallmentCount = (int)Count;
        lineItem.InstallmentAppendCounter = AppendCounter;
        // An installment line carries no service and bills one unit at the first installment's
        // amount.
        lineItem.ServiceId = null;
        lineItem.ServiceName = null;
        lineItem.Quantity = 1m;
        lineItem.Rate = InstallmentPlan.Split(Total, (int)Count).Item1;
    }

    private string? ValidateTerms()
    {
        if (Total <= decimal.Zero)
        {
            return "Enter the prepaid total.";
        }
        if (Count < decimal.One || Count > 999 || Count != decimal.Truncate(Count))
        {
            return $"Number of installments must be a whole number from 1 to {999}.";
        }
        return null;
    }
}
