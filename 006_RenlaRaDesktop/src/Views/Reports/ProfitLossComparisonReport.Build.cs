/*
 * Creates in code the controls for each part of the comparison table: the category cell for each
 * line, the caption cells for each period, and a row of amount cells for each line that repeats
 * one cell group per period. Every control binds by path to the item it is templated for, so the
 * controls hold no state of their own. Show flags on each period hide whole columns at once, in
 * the captions and in the amounts alike. The helpers Amount, Caption and BoundText give both sets
 * of cells the same widths, right padding of 8 and right alignment, so each caption stays above
 * its figures.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

/// <summary>
/// The item templates and panels InitializeComponent (ProfitLossComparisonReport.Layout.cs) builds
/// the comparison grid from. The cell widths match the view model's column widths (120 current,
/// 100 prior year, 100 $ change, 80 % change, 80 % of income), so each period's cells fill its
/// GroupWidth.
/// </summary>
public partial class ProfitLossComparisonReport
{
    /// <summary>
    /// Items in the display and comparison pickers show only their DisplayName in 12-point text.
    /// </summary>
    private static Control BuildPeriodDisplayItemTemplate() => BoundText("DisplayName", 12);

    private static Control BuildComparisonOptionTemplate() => BoundText("DisplayName", 12);

    /// <summary>
    /// The fixed category column: the line name, indented by level, bold for headers and totals.
    /// Section and group headers toggle their section through OnComparisonRowPressed.
    /// </summary>
    private Control BuildCategoryRowTemplate()
    {
        // Height 30 matches the data row in BuildDataRowTemplate, so category and amount rows line
        // up. The empty Binding puts the line item itself in Tag, which lets the press handler
        // tell which line was pressed.
        var row = new Border { Height = 30, Padding = new Thickness(12, 0, 8, 0) };
        row.Bind(Border.TagProperty, new Binding());
        row.PointerPressed += OnComparisonRowPressed;

        var name = BoundText("Name", 12);
        name.VerticalAlignment = VerticalAlignment.Center;
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        // IndentConverter turns the level into a left margin of 16 per level, so level 2 is
        // indented by 32.
        name.Bind(TextBlock.MarginProperty, new Binding("IndentLevel") { Converter = IndentConverter });
        // The name is SemiBold if any of the four flags is true and Normal only when all four are
        // false.
        name.Bind(TextBlock.FontWeightProperty, new MultiBinding
        {
            Converter = HeaderWeightConverter,
            Bindings = { new Binding("IsSectionHeader"), new Binding("IsGroupHeader"), new Binding("IsSubtotal"), new Binding("IsGrandTotal") }
        });
        name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        row.Child = name;
        return row;
    }

    private static Panel BuildHeaderItemsPanel() => PeriodHeaderPanelTemplate.Build()!;

    private static Control BuildPeriodHeaderTemplate() => CreatePeriodHeaderCell();

    private static Panel BuildSubHeaderItemsPanel() => PeriodRowPanelTemplate.Build()!;

    /// <summary>
    /// Captions of one period's cells; only the columns the period shows are visible.
    /// </summary>
    private static Control BuildPeriodSubHeaderTemplate()
    {
        // The right margin of 1 matches the one in BuildCellGroup, so the caption groups and the
        // amount groups step across by the same widths.
        var cells = new StackPanel { Orientation = Orientation.Horizontal, Height = 28, Margin = new Thickness(0, 0, 1, 0) };
        cells.Bind(Panel.BackgroundProperty, new DynamicResourceExtension("BackgroundSecondaryBrush"));
        // Actual has no visibility path and is always shown. The prior-year caption takes its text
        // from ComparisonLabel instead of a fixed string.
        cells.Children.Add(Caption(120, null, "Actual", null));
        cells.Children.Add(Caption(100, "ShowPriorYear", null, "ComparisonLabel"));
        cells.Children.Add(Caption(100, "ShowDollarChange", "$ Chg", null));
        cells.Children.Add(Caption(80, "ShowPercentChange", "% Chg", null));
        cells.Children.Add(Caption(80, "ShowPercentOfIncome", "% Inc", null));
        return cells;
    }

    /// <summary>
    /// One line's amounts: a cell group per period (PeriodCellGroups), negative figures coloured.
    /// </summary>
    private static Control BuildDataRowTemplate()
    {
        // Height 30 keeps each amount row level with its category row. Each item in
        // PeriodCellGroups becomes one cell group, laid out side by side.
        var groups = new ItemsControl
        {
            Height = 30,
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal }),
            ItemTemplate = new FuncDataTemplate<PeriodCellGroup>((_, _) => BuildCellGroup())
        };
        groups.Bind(ItemsControl.ItemsSourceProperty, new Binding("PeriodCellGroups"));
        return groups;
    }

    private static Control BuildCellGroup()
    {
        var cells = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 1, 0) };
        cells.Children.Add(Amount(120, null, "FormattedCurrent", "IsCurrentNegative", null));
        // Only the prior-year cell passes "PY" to the brush converter. The % of income cell has no
        // negative flag, so it always uses TextSecondaryBrush.
        cells.Children.Add(Amount(100, "ShowPriorYear", "FormattedPriorYear", "IsPriorNegative", "PY"));
        cells.Children.Add(Amount(100, "ShowDollarChange", "FormattedDollarChange", "IsDollarChangeNegative", null));
        cells.Children.Add(Amount(80, "ShowPercentChange", "FormattedPercentChange", "IsPercentChangeNegative", null));
        cells.Children.Add(Amount(80, "ShowPercentOfIncome", "FormattedPercentOfIncome", null, null));
        return cells;
    }

    /// <summary>
    /// With a negativePath, the colour comes from NegativeAmountBrushConverter applied to that flag
    /// and brushParameter. Without one, the colour is TextSecondaryBrush. A null visiblePath leaves
    /// the cell always visible.
    /// </summary>
    private static Control Amount(double width, string? visiblePath, string textPath, string? negativePath, string? brushParameter)
    {
        var text = BoundText(textPath, 12);
        text.TextAlignment = TextAlignment.Right;
        text.VerticalAlignment = VerticalAlignment.Center;
        if (negativePath != null)
            text.Bind(TextBlock.ForegroundProperty, new Binding(negativePath) { Converter = NegativeAmountBrushConverter.Instance, ConverterParameter = brushParameter });
        else
            text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

        var cell = new Border { Width = width, Padding = new Thickness(0, 0, 8, 0), Child = text };
        if (visiblePath != null)
            cell.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        return cell;
    }

    private static Control Caption(double width, string? visiblePath, string? text, string? textPath)
    {
        var label = new TextBlock
        {
            FontSize = 10,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(0, 0, 8, 0),
            Text = text
        };
        // When textPath is given, the binding replaces any fixed text, so the caption follows the
        // bound value.
        if (textPath != null)
            label.Bind(TextBlock.TextProperty, new Binding(textPath));
        label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

        var cell = new Border { Width = width, Child = label };
        if (visiblePath != null)
            cell.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
        return cell;
    }

    private static TextBlock BoundText(string path, double fontSize)
    {
        var text = new TextBlock { FontSize = fontSize };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    /// <summary>
    /// Level 3 gives Thickness(48, 0, 0, 0); the top, right and bottom margins stay 0.
    /// </summary>
    private static readonly Avalonia.Data.Converters.IValueConverter IndentConverter =
        new Avalonia.Data.Converters.FuncValueConverter<int, Thickness>(level => new Thickness(level * 16, 0, 0, 0));

    private static readonly Avalonia.Data.Converters.IMultiValueConverter HeaderWeightConverter =
        new Avalonia.Data.Converters.FuncMultiValueConverter<bool, FontWeight>(flags => flags.Any(f => f) ? FontWeight.SemiBold : FontWeight.Normal);
}
