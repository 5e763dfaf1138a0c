/*
 * Builds the month rows of the income-vs-expense report in code and starts the view model's load
 * whenever an IncomeExpenseReportViewModel becomes the data context. Each month group is a header
 * Border whose Tag is bound to its own data context, an IncomeMonthGroupViewModel, so the press
 * handler can recover the group from the sender and flip IsExpanded. That one flag drives both
 * chevron icons and the visibility of the month's section list through bindings, so the handler
 * never touches the controls themselves.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

/// <summary>
/// Income Vs Expense — income/expense movements grouped by month. Each month group
/// header toggles the expand/collapse arrow and shows subtotals (Income, Expenses,
/// Net Savings). Shares the expense report's shell (period/currency/search bar via
/// the bound <see cref="IncomeExpenseReportViewModel"/>).
/// </summary>
public partial class IncomeVsExpenseReport : UserControl
{
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // A null data context or any other type starts no load; the returned task is discarded, so
        // this override returns without waiting for the load to finish.
        if (DataContext is IncomeExpenseReportViewModel vm)
            _ = vm.LoadAsync(); // initial load (guarded by IsLoading)
    }

    /// <summary>
    /// Toggles the month group's expand/collapse. The arrow chevron is an icon, which
    /// is non-interactive (IsHitTestVisible=false in XAML) so this header tap fires
    /// exactly once.
    /// </summary>
    private void OnMonthGroupHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        // Ignores presses from anything but a header Border whose bound Tag holds a month group.
        if (sender is not Border { Tag: IncomeMonthGroupViewModel group })
            return;
        group.IsExpanded = !group.IsExpanded;
        // Marking the event handled stops the press from bubbling further up to ancestor controls.
        e.Handled = true;
    }

    /// <summary>
    /// Builds one month group: a clickable header row with the chevron, the month and
    /// its subtotals, the month's sections (shown while expanded) and a thin divider.
    /// </summary>
    private Control BuildMonthGroup()
    {
        var root = new StackPanel();

        // The transparent background makes the whole padded area hit-testable, and the empty
        // Binding sets Tag to the row's data context.
        var header = new Border
        {
            Padding = new Thickness(8),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = Brushes.Transparent,
            [!Control.TagProperty] = new Binding(),
        };
        // Handling both Direct and Bubble routes means presses on the header's child text blocks,
        // which bubble up, also toggle the group.
        header.AddHandler(PointerPressedEvent, OnMonthGroupHeaderPressed,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);
        root.Children.Add(header);

        // Columns are chevron (auto), month label (fills remaining space), three fixed 110-wide
        // amount columns and a 70-wide savings-rate column.
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,110,110,110,70") };
        header.Child = headerGrid;

        var chevron = new Panel { VerticalAlignment = VerticalAlignment.Center, Width = 16 };
        Grid.SetColumn(chevron, 0);
        // The two chevrons bind to IsExpanded and its negation, so exactly one of them shows at a
        // time.
        chevron.Children.Add(new SymbolIcon
        {
            Symbol = Symbol.ChevronDown,
            FontSize = 12,
            [!IsVisibleProperty] = new Binding("IsExpanded"),
            [!FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
        });
        chevron.Children.Add(new SymbolIcon
        {
            Symbol = Symbol.ChevronRight,
            FontSize = 12,
            [!IsVisibleProperty] = new Binding("!IsExpanded"),
            [!FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
        });
        headerGrid.Children.Add(chevron);

        var monthText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("MonthLabel"),
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush"),
        };
        Grid.SetColumn(monthText, 1);
        headerGrid.Children.Add(monthText);

        // Local helper for the right-aligned monospace semibold amount cells; the text and
        // foreground bindings are supplied per column.
        TextBlock AmountCell(int column, IBinding text, IBinding foreground)
        {
            var cell = new TextBlock
            {
                [!TextBlock.TextProperty] = text,
                TextAlignment = TextAlignment.Right,
                [!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("MonospaceFont"),
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 12, 0),
                [!TextBlock.ForegroundProperty] = foreground,
            };
            Grid.SetColumn(cell, column);
            return cell;
        }

        headerGrid.Children.Add(AmountCell(2,
            new Binding("TotalIncome") { StringFormat = "C" },
            new DynamicResourceExtension("SemanticPositiveBrush")));
        headerGrid.Children.Add(AmountCell(3,
            new Binding("TotalExpenses") { StringFormat = "C" },
            new DynamicResourceExtension("SemanticNegativeBrush")));
        // The two-section custom format prefixes a sign and the current culture's currency symbol,
        // read once when the group is built; with symbol "$", 1234.5 shows "+$1,234.50", -20 shows
        // "-$20.00", and zero takes the first section, giving "+$0.00".
        headerGrid.Children.Add(AmountCell(4,
            new Binding("NetSavings")
            {
                StringFormat = "{0:+'" + CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol + "'#,##0.00;-'"
                    + CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol + "'#,##0.00}"
            },
            new Binding("IsNetPositive") { Converter = BoolToColorConverter.PositiveNegative }));

        var sideText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("SavingsRateText"),
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
        };
        Grid.SetColumn(sideText, 5);
        headerGrid.Children.Add(sideText);

        // The container theme stretches each section to full width; the whole list hides when the
        // group is collapsed.
        root.Children.Add(new ItemsControl
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding("Sections"),
            [!IsVisibleProperty] = new Binding("IsExpanded"),
            ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
            {
                Setters = { new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch) },
            },
            ItemTemplate = CreateSectionTemplate(),
        });

        // One-pixel divider separating this month from the next group.
        root.Children.Add(new Border
        {
            Height = 1,
            [!Border.BackgroundProperty] = new DynamicResourceExtension("BorderSubtleBrush"),
            Margin = new Thickness(0, 2),
        });

        return root;
    }
}
