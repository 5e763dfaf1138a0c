/*
 * Builds one transaction line in code as a bordered five-column grid. The constructor only loads
 * the control's markup. Each cell binds to Date, Description, Reference, AccountName or Amount on
 * whatever DataContext the row receives. The reference and account cells show only when flags on
 * the nearest UserControl ancestor's DataContext are true. Brushes and fonts come from dynamic
 * resources, so they update when those resources change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Reports;

public partial class IncomeVsExpenseReport : UserControl
{
    public IncomeVsExpenseReport()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns the Border as the row root; the grid and all five text cells sit inside it.
    /// </summary>
    private static Control BuildTransactionRow()
    {
        var row = new Border
        {
            Padding = new Thickness(6, 3, 6, 3),
            Margin = new Thickness(84, 0, 0, 0),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // A dynamic resource is re-resolved when the resource changes, unlike a fixed brush.
        row.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderSubtleBrush"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("80,*,Auto,Auto,110")
        };
        row.Child = grid;

        var date = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Left
        };
        Grid.SetColumn(date, 0);
        // In this custom format, "/" stands for the formatting culture's date separator.
        date.Bind(TextBlock.TextProperty, new Binding("Date") { StringFormat = "{0:MM/dd/yyyy}" });
        date.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(date);

        var description = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 8, 0),
            TextAlignment = TextAlignment.Left,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(description, 1);
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        grid.Children.Add(description);

        var reference = new TextBlock
        {
            FontSize = 11,
            Margin = new Thickness(0, 0, 8, 0),
            Width = 56,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Left
        };
        Grid.SetColumn(reference, 2);
        reference.Bind(TextBlock.TextProperty, new Binding("Reference"));
        reference.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        // The binding walks up to the nearest UserControl and reads the flag from its DataContext,
        // not the row's. FallbackValue false keeps the cell hidden while that path cannot be
        // resolved.
        reference.Bind(Visual.IsVisibleProperty, new Binding("DataContext.ShowReferenceColumn")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            FallbackValue = false
        });
        reference.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(reference);

        var account = new TextBlock
        {
            FontSize = 11,
            Margin = new Thickness(0, 0, 8, 0),
            Width = 140,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Left,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(account, 3);
        account.Bind(TextBlock.TextProperty, new Binding("AccountName"));
        // Same ancestor lookup and hidden default as the reference cell, driven by
        // ShowAccountColumn.
        account.Bind(Visual.IsVisibleProperty, new Binding("DataContext.ShowAccountColumn")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            FallbackValue = false
        });
        account.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(account);

        var amount = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(amount, 4);
        // "C" is the culture's currency format; in en-US, 1234.5 displays as $1,234.50.
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
        amount.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        amount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        grid.Children.Add(amount);

        return row;
    }
}
