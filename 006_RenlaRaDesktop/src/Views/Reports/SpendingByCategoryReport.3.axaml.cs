/*
 * Builds the controls that make up the spending-by-category report: each static builder returns a
 * new control whose bindings name a property of the data context it will inherit once placed.
 * Themed values such as brushes and the monospace font come through BindResource, so they follow
 * resource changes rather than being fixed when the control is built. The summary row is a
 * bordered three-column grid that shows a total label and a total amount.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Reports;

/// <summary>
/// Report view listing spending per category. It uses cells for a colour swatch,
/// text columns, the amount in mono, the share of the total and a muted extra
/// column. A bordered summary row sits beneath them.
/// </summary>
public partial class SpendingByCategoryReport : UserControl
{
    /// <summary>
    /// Each call creates a fresh control, so every row that uses a builder gets its own instance
    /// and its own bindings.
    /// </summary>
    private static Control BuildParentCategoryCell()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("ParentCategory"));
        return text;
    }

    private static Control BuildNameCell()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        return text;
    }

    private static Control BuildDescriptionCell()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Description"));
        return text;
    }

    private static Control BuildColorSwatchCell()
    {
        var swatch = new Border
        {
            Width = 4,
            Height = 16,
            CornerRadius = new CornerRadius(2),
            VerticalAlignment = VerticalAlignment.Center
        };

        // The brush is not a visual, so it has no data context of its own; passing swatch as the
        // anchor makes "Color" resolve against the swatch's context, and the converter turns that
        // value into a Color.
        var brush = new SolidColorBrush();
        brush.Bind(SolidColorBrush.ColorProperty, new Binding("Color")
        {
            Converter = StringToColorConverter.Instance
        }, swatch);
        swatch.Background = brush;
        return swatch;
    }

    private static Control BuildAmountCell()
    {
        var text = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        // The "C" format renders Amount as currency in the current culture, and the monospace font
        // keeps digits aligned down the right-aligned column.
        text.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
        BindResource(text, TextBlock.FontFamilyProperty, "MonospaceFont");
        BindResource(text, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        return text;
    }

    private static Control BuildPercentageCell()
    {
        var text = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        // The "{0:F1}%" format gives one decimal place and appends a percent sign, so 12.34 shows
        // as "12.3%".
        text.Bind(TextBlock.TextProperty, new Binding("Percentage") { StringFormat = "{0:F1}%" });
        BindResource(text, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        return text;
    }

    private static Control BuildTransactionCountCell()
    {
        var text = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        text.Bind(TextBlock.TextProperty, new Binding("TransactionCount"));
        BindResource(text, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        return text;
    }

    /// <summary>
    /// The grid columns "24,*,120" give a fixed 24-pixel first column, a star-sized middle column
    /// that takes the remaining width, and a 120-pixel amount column; only the bottom edge of the
    /// border is drawn.
    /// </summary>
    private static Control BuildSummaryRow()
    {
        var row = new Border
        {
            Padding = new Thickness(12, 4, 12, 4),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        BindResource(row, Border.BorderBrushProperty, "BorderSubtleBrush");

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("24,*,120")
        };
        row.Child = grid;

        var spacer = new TextBlock { Text = "", Width = 24 };
        Grid.SetColumn(spacer, 0);
        grid.Children.Add(spacer);

        var label = new TextBlock { FontSize = 13 };
        Grid.SetColumn(label, 1);
        label.Bind(TextBlock.TextProperty, new Binding("TotalLabel"));
        BindResource(label, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        grid.Children.Add(label);

        var amount = new TextBlock();
        Grid.SetColumn(amount, 2);
        amount.Bind(TextBlock.TextProperty, new Binding("TotalAmount") { StringFormat = "C" });
        // The style class lets any selector matching report-amount style this text.
        amount.Classes.Add("report-amount");
        BindResource(amount, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        grid.Children.Add(amount);

        return row;
    }

    /// <summary>
    /// GetResourceObservable looks up the key through the target's resource chain and emits again
    /// when that resource changes, so the bound property updates without the control being rebuilt.
    /// </summary>
    private static void BindResource(StyledElement target, AvaloniaProperty property, string key)
    {
        target.Bind(property, target.GetResourceObservable(key));
    }
}
