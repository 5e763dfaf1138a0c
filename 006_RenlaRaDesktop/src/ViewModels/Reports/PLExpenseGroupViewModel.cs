/*
 * Groups P&L line items under a name with an expanded flag, and works out the subtotals and the
 * percent change from the items each time they are read. CurrentSubtotal adds up the current
 * amounts. ComparisonSubtotal exists only when every item has a comparison amount. ChangePercent
 * uses that comparison subtotal, and ChangePercentDisplay formats it for the view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// View model for a collapsible expense group.
/// </summary>
public partial class PLExpenseGroupViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _groupName = string.Empty;

    [ObservableProperty]
    private bool _isExpanded = true;

    public ObservableCollection<PLLineItemViewModel> Items { get; } = [];

    public decimal CurrentSubtotal
        => Items.Sum(i => i.CurrentAmount);

    public decimal? ComparisonSubtotal
    {
        get
        {
            // Null if any item lacks a comparison amount; an empty group gives 0, which makes
            // ChangePercent null.
            var items = Items.Where(i => i.ComparisonAmount.HasValue).ToList();
            return items.Count == Items.Count
                ? items.Sum(i => i.ComparisonAmount!.Value)
                : null;
        }
    }

    /// <summary>
    /// Dividing by the absolute value keeps the sign meaning "up" or "down": current 120 against
    /// comparison -100 gives (120+100)/100*100 = +220.
    /// </summary>
    public decimal? ChangePercent
        => ComparisonSubtotal.HasValue && ComparisonSubtotal.Value != 0
            ? ((CurrentSubtotal - ComparisonSubtotal.Value) / Math.Abs(ComparisonSubtotal.Value)) * 100
            : null;

    public string ChangePercentDisplay
        => ChangePercent.HasValue
            ? $"{(ChangePercent.Value >= 0 ? "+" : "")}{ChangePercent.Value:F0}%"
            : "—";
    public IRelayCommand<PLLineItemViewModel>? SelectCommand { get; }

    public PLExpenseGroupViewModel(string groupName, IRelayCommand<PLLineItemViewModel>? selectCommand = null)
    {
        GroupName = groupName;
        SelectCommand = selectCommand;
    }
}
