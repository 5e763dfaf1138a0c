using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports.Components;

/// <summary>
/// One month of the income vs. expense transaction view; pressing a section row expands or
/// collapses it.
/// </summary>
public partial class InlineMonthTransactionDetail : UserControl
{
    public InlineMonthTransactionDetail()
    {
        InitializeComponent();
    }

    private void OnSectionPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border { Tag: IncomeExpenseSectionViewModel section })
        {
            section.IsExpanded = !section.IsExpanded;
            e.Handled = true;
        }
    }
}
