/*
 * Builds in code the templates for a row of period column headers: two static panel templates lay
 * items out horizontally, and a data template creates one header cell per item through
 * CreatePeriodHeaderCell. Each cell reads its width and caption from its data item through
 * bindings, so the static templates hold no per-report state and are shared by every instance.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossComparisonReport : UserControl
{
    private static readonly FuncTemplate<Panel?> PeriodHeaderPanelTemplate =
        new(() => new StackPanel { Orientation = Orientation.Horizontal });

    /// <summary>
    /// Both template arguments are ignored, and the cell gets its data only through the bindings
    /// set inside it, so each call builds a fresh cell.
    /// </summary>
    private static readonly FuncDataTemplate<object?> PeriodHeaderCellTemplate =
        new((_, _) => CreatePeriodHeaderCell());

    private static readonly FuncTemplate<Panel?> PeriodRowPanelTemplate =
        new(() => new StackPanel { Orientation = Orientation.Horizontal });

    // The constructor is the one in ProfitLossComparisonReport.axaml.cs.

    private static Control CreatePeriodHeaderCell()
    {
        var header = new Border
        {
            Height = 30,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Margin = new Thickness(0, 0, 1, 0)
        };
        // Width binds to GroupWidth on the cell's DataContext, the period item, so each header
        // matches its column; an item without that property leaves the width unset.
        header.Bind(Layoutable.WidthProperty, new Binding("GroupWidth"));
        // Dynamic resource bindings are resolved again when the resource changes, so a theme
        // switch recolours existing headers without rebuilding them.
        header.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundTertiaryBrush"));
        header.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderSubtleBrush"));

        var label = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

        header.Child = label;
        return header;
    }
}
