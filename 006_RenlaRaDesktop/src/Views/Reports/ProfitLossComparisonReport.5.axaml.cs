/*
 * Builds a report's column-header strip in code: a bottom-bordered bar with five fixed-width,
 * right-aligned label cells. Every binding resolves against the inherited DataContext, and every
 * brush is a dynamic resource, so theme changes recolour it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossComparisonReport : UserControl
{
    public ProfitLossComparisonReport()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private static Control BuildColumnHeader()
    {
        var header = new Border
        {
            Height = 28,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Margin = new Thickness(0, 0, 1, 0)
        };
        // The strip's width comes from HeaderWidth, while the cells have fixed widths totalling
        // 480 when all are shown.
        header.Bind(Border.WidthProperty, new Binding("HeaderWidth"));
        header.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush"));
        header.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderSubtleBrush"));

        var cells = new StackPanel { Orientation = Orientation.Horizontal };
        // A null visibility path leaves the Actual column always visible; the other four columns
        // follow their Show* flags.
        cells.Children.Add(CreateHeaderCell(120, null, "TextSecondaryBrush", "Actual", null));
        // Null text plus a text path makes this cell's caption follow ComparisonLabel.
        cells.Children.Add(CreateHeaderCell(100, "ShowComparison", "TextTertiaryBrush", null, "ComparisonLabel"));
        cells.Children.Add(CreateHeaderCell(100, "ShowDollarChange", "TextSecondaryBrush", "$ Chg", null));
        cells.Children.Add(CreateHeaderCell(80, "ShowPercentChange", "TextSecondaryBrush", "% Chg", null));
        cells.Children.Add(CreateHeaderCell(80, "ShowPercentOfRevenue", "TextSecondaryBrush", "% Rev", null));

        header.Child = cells;
        return header;
    }

    private static Border CreateHeaderCell(double width, string? isVisiblePath, string foregroundKey, string? text, string? textPath)
    {
        var label = new TextBlock
        {
            FontSize = 10,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(0, 0, 8, 0)
        };
        // A text path takes precedence over literal text, so a cell's caption is either bound or
        // fixed, never both.
        if (textPath != null)
            label.Bind(TextBlock.TextProperty, new Binding(textPath));
        else
            label.Text = text;
        label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(foregroundKey));

        var cell = new Border { Width = width, Child = label };
        // A hidden cell in the horizontal StackPanel takes no space, so the visible columns close
        // up.
        if (isVisiblePath != null)
            cell.Bind(Visual.IsVisibleProperty, new Binding(isVisiblePath));
        return cell;
    }
}
