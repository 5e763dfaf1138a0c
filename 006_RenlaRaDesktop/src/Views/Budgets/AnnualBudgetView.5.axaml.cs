using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Budgets;

/// <summary>
/// Annual budget view. Per-month amounts are laid out in a fixed twelve-column grid,
/// one column of 80 px per month.
/// </summary>
public partial class AnnualBudgetView : UserControl
{
    /// <summary>
    /// The order sets the column order, and each name must match a property on Totals, since it is
    /// placed into the binding path.
    /// </summary>
    private static readonly string[] MonthPropertyNames =
    {
        "January", "February", "March", "April", "May", "June",
        "July", "August", "September", "October", "November", "December"
    };

    public AnnualBudgetView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds the row that shows one amount per month, formatted without decimals in the
    /// monospace font and coloured by whether the row is income.
    /// </summary>
    private Control BuildMonthTotalsRow()
    {
        var row = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(12, 8, 12, 8),
            Height = 40
        };
        // A resource observable rather than a one-off lookup lets the brushes follow theme
        // changes.
        row.Bind(Border.BorderBrushProperty, row.GetResourceObservable("BorderMutedBrush"));
        row.Bind(Border.BackgroundProperty, row.GetResourceObservable("BackgroundElevatedBrush"));

        // Twelve 80 px columns, 960 px in all, must stay in step with the twelve month names.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("80,80,80,80,80,80,80,80,80,80,80,80"),
            VerticalAlignment = VerticalAlignment.Center
        };
        row.Child = grid;

        var converter = (IValueConverter?)this.FindResource("IncomeToBrushConverter");
        var font = (FontFamily)this.FindResource("MonospaceFont")!;

        for (var column = 0; column < MonthPropertyNames.Length; column++)
        {
            var amount = new TextBlock();
            Grid.SetColumn(amount, column);
            // N0 rounds to whole numbers with group separators, so 1234.6 shows as "1,235" under
            // an English culture.
            amount.Bind(TextBlock.TextProperty,
                new Binding($"Totals.{MonthPropertyNames[column]}.Amount") { StringFormat = "{0:N0}" });
            amount.FontFamily = font;
            amount.Bind(TextBlock.ForegroundProperty,
                new Binding("IsIncome") { Converter = converter });
            // Right alignment in a monospace font lines up digits across rows.
            amount.HorizontalAlignment = HorizontalAlignment.Right;
            grid.Children.Add(amount);
        }

        return row;
    }
}
