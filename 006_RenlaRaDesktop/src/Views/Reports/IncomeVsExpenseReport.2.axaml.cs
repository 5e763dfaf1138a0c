/*
 * Builds the income-versus-expense report control by filling it from its paired XAML markup when
 * constructed.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.Views;
using RenlaRa.Desktop.Views.Reports.Components;
using RenlaRa.Infrastructure.Data;

namespace RenlaRa.Desktop.Views.Reports;

public partial class IncomeVsExpenseReport : UserControl
{
    public IncomeVsExpenseReport()
    {
        // Populates this control from its XAML so the markup-defined children exist once
        // construction returns.
        AvaloniaXamlLoader.Load(this);
    }
}
