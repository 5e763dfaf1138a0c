/*
 * Observable row for allocating an amount against one invoice. The invoice figures are set once at
 * creation, while the selection flag and apply amount can change. Changing ApplyAmount also raises
 * notification for FormattedApply, so bound text stays current.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class InvoiceAllocationItem : ObservableObject
{
    [ObservableProperty] public partial bool IsSelected { get; set; }
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormattedApply))]
    public partial decimal ApplyAmount { get; set; }

    public Guid    InvoiceId     { get; init; }
    public string  InvoiceNumber { get; init; } = string.Empty;
    public DateOnly DueDate      { get; init; }
    public decimal Total         { get; init; }
    public decimal AmountPaid    { get; init; }
    public decimal BalanceDue    { get; init; }

    public string FormattedBalance => BalanceDue.ToString("C");
    /// <summary>
    /// Zero or negative amounts show a dash rather than a currency string, using current-culture
    /// formatting.
    /// </summary>
    public string FormattedApply   => ApplyAmount > 0 ? ApplyAmount.ToString("C") : "—";
}
