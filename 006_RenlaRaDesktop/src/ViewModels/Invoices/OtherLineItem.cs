/*
 * Observable editable line holding an amount, an optional category and an optional memo. Amount
 * changes also notify FormattedAmount.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Categories.DTOs;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class OtherLineItem : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormattedAmount))]
    public partial decimal Amount { get; set; }

    [ObservableProperty] public partial CategorySummaryDto? SelectedCategory { get; set; }
    [ObservableProperty] public partial string? Memo { get; set; }
    /// <summary>
    /// Shows a dash for 0 or negatives; 12.5 shows as culture currency.
    /// </summary>
    public string FormattedAmount => Amount > 0 ? Amount.ToString("C") : "—";
}
