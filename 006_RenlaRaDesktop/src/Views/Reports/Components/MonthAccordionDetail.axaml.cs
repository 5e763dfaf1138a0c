using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports.Components;

/// <summary>
/// One month of the income vs. expense detail view; pressing a section or category row expands or
/// collapses it.
/// </summary>
public partial class MonthAccordionDetail : UserControl
{
    public MonthAccordionDetail()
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

    private void OnCategoryPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border { Tag: IncomeExpenseCategoryRowViewModel row })
        {
            row.IsExpanded = !row.IsExpanded;
            e.Handled = true;
        }
    }
}
