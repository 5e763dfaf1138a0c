/*
 * Avalonia user control code-behind whose constructor loads the control's XAML-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Dashboard.Widgets;

public partial class BudgetStatusWidget : UserControl
{
    public BudgetStatusWidget()
    {
        InitializeComponent();
    }
}
