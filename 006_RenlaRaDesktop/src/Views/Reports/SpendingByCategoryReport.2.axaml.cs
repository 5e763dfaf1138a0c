/*
 * Builds the whole spending-by-category report view in code: a filter bar above a body that holds
 * a loading overlay and a tabbed report. Almost every element gets its data from string-path
 * bindings resolved against the control's DataContext, and its colours from dynamic resource keys,
 * so the tree reacts to view-model and theme changes without further code. The Data tab stacks a
 * title block, a toolbar and three mode sections. Each section's visibility is bound to
 * IsSummaryMode, IsDetailMode or IsTransactionsMode, and the toolbar's mode buttons switch between
 * them through SetViewModeCommand. BuildLayout is the entry point, and the other builders are
 * reached only from it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using RenlaRa.Desktop.Helpers;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.Views.Reports.Components;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using LegendPosition = LiveChartsCore.Measure.LegendPosition;
using PieChart = LiveChartsCore.SkiaSharpView.Avalonia.PieChart;
using ProgressRing = FluentAvalonia.UI.Controls.ProgressRing;
using Symbol = FluentIcons.Common.Symbol;
using SymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByCategoryReport : UserControl
{
    /// <summary>
    /// Used by every empty message: the summary grid's, and both group sections' through
    /// BuildGroupSection, so all modes show the same wording.
    /// </summary>
    private const string EmptyMessageText = "No spending found for the selected period, account, and filters.";

    /// <summary>
    /// Assigns Content outright, replacing any earlier tree, so a second call would rebuild every
    /// control and re-register the four styles below.
    /// </summary>
    private void BuildLayout()
    {
        // Base look for the three buttons that ModeButton tags with "display-mode-btn":
        // transparent, so only the active one is filled.
        Styles.Add(new Style(x => x.OfType<Button>().Class("display-mode-btn"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent) }
        });
        // Matches only when both classes are present; ModeButton toggles "active" from its mode
        // flag, so the button whose flag is true gets the accent fill.
        Styles.Add(new Style(x => x.OfType<Button>().Class("display-mode-btn").Class("active"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, Resource("AccentPrimaryBrush")) }
        });
        // Descendant selector that reaches into the IconLabel content of an active mode button and
        // targets its TextBlock.
        Styles.Add(new Style(x => x.OfType<Button>().Class("display-mode-btn").Class("active").Descendant().OfType<TextBlock>())
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, Resource("TextInverseBrush")) }
        });
        // Same as the text rule, but for the icon; it sets FAIconElement.ForegroundProperty, the
        // property IconLabel binds on each SymbolIcon.
        Styles.Add(new Style(x => x.OfType<Button>().Class("display-mode-btn").Class("active").Descendant().OfType<SymbolIcon>())
        {
            Setters = { new Setter(FAIconElement.ForegroundProperty, Resource("TextInverseBrush")) }
        });

        var filterBar = new ReportFilterBar();
        // Row 0 of the outer grid is Auto, so the filter bar takes its natural height and the body
        // gets all remaining space in the star row.
        Grid.SetRow(filterBar, 0);

        var body = new Grid();
        Grid.SetRow(body, 1);
        // The overlay and the report share one grid cell; their visibility bindings are IsLoading
        // and !IsLoading, so only one of the two is shown at a time.
        body.Children.Add(BuildLoadingOverlay());
        body.Children.Add(BuildReportContent());

        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Children = { filterBar, body }
        };
    }

    /// <summary>
    /// Wraps a DynamicResourceExtension as a binding, so the brush is looked up by key at runtime
    /// and follows theme switches instead of being fixed when the control is built.
    /// </summary>
    private static IBinding Resource(string key) => new DynamicResourceExtension(key);

    private static Control BuildLoadingOverlay()
    {
        var loadingText = new TextBlock { Text = "Loading report..." };
        loadingText.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));

        var overlay = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new StackPanel
            {
                Spacing = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                Children =
                {
                    new ProgressRing { IsIndeterminate = true, Width = 48, Height = 48 },
                    loadingText
                }
            }
        };
        // The overlay exists permanently and is shown only while IsLoading is true; the ring spins
        // regardless because it is indeterminate.
        overlay.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));
        return overlay;
    }

    private Control BuildReportContent()
    {
        var tabs = new TabControl();
        // Ties the selected tab to SelectedTabIndex, so the view model can decide whether Data
        // (index 0) or Graph (index 1) is showing.
        tabs.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("SelectedTabIndex"));
        tabs.Items.Add(new TabItem { Header = "Data", Content = BuildDataTab() });

        var graphTab = new TabItem { Header = "Graph", Content = BuildGraph() };
        // The Graph tab is hidden rather than removed when IsChartVisible is false, so tab indexes
        // stay the same in both cases.
        graphTab.Bind(Visual.IsVisibleProperty, new Binding("IsChartVisible"));
        tabs.Items.Add(graphTab);

        var content = new Grid { Children = { tabs } };
        // The "!" prefix negates the bound value, making the report the exact complement of the
        // loading overlay.
        content.Bind(Visual.IsVisibleProperty, new Binding("!IsLoading"));
        return content;
    }

    /// <summary>
    /// The report "paper" has MinWidth and MaxWidth both set to 900, so it never reflows with the
    /// window; the ScrollViewer scrolls vertically when it is taller than the tab.
    /// </summary>
    private Control BuildDataTab()
    {
        var paper = new Border
        {
            MaxWidth = 900,
            MinWidth = 900,
            Child = new StackPanel
            {
                Children =
                {
                    BuildTitleBlock(),
                    BuildToolbar(),
                    BuildSummarySection(),
                    BuildGroupSection("IsDetailMode", group => BuildDetailGroup(group)),
                    BuildGroupSection("IsTransactionsMode", group => BuildTransactionGroup(group))
                }
            }
        };
        // The "report-paper" and "report-paper-bg" classes carry the paper styling, which these
        // builders leave to the stylesheet.
        paper.Classes.Add("report-paper");

        var background = new Border
        {
            Child = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = paper
            }
        };
        background.Classes.Add("report-paper-bg");
        return background;
    }

    /// <summary>
    /// Three centred lines bound to ReportTitle, BusinessName and ReportSubtitle, each styled
    /// through its own class.
    /// </summary>
    private static Control BuildTitleBlock() =>
        new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 20),
            Children =
            {
                ClassedText("ReportTitle", "report-paper-title"),
                ClassedText("BusinessName", "report-paper-business"),
                ClassedText("ReportSubtitle", "report-paper-subtitle")
            }
        };

    private static TextBlock ClassedText(string path, string className)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding(path));
        text.Classes.Add(className);
        return text;
    }

    /// <summary>
    /// The toolbar grid is "*,Auto": the mode switch takes its natural width at the right, and the
    /// option panels fill the rest at the left.
    /// </summary>
    private Control BuildToolbar()
    {
        var groupingPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                OptionLabel("View:"),
                OptionComboBox("GroupingOptions", "SelectedGroupingOption", 180,
                    new FuncDataTemplate<CategoryGroupingOption>((option, _) => BuildGroupingOptionItem(option)))
            }
        };
        // Grouping options appear in summary and detail modes; transactions mode swaps in the
        // column-set and PDF-scope pickers instead.
        groupingPanel.Bind(Visual.IsVisibleProperty, new Binding("!IsTransactionsMode"));

        var transactionOptions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                OptionLabel("Columns:"),
                OptionComboBox("ColumnSetOptions", "SelectedColumnSetOption", 160,
                    new FuncDataTemplate<TransactionColumnSetOption>((option, _) => BuildColumnSetOptionItem(option))),
                OptionComboBox("PdfTransactionScopeOptions", "SelectedPdfTransactionScopeOption", 200,
                    new FuncDataTemplate<PdfTransactionScopeOption>((option, _) => BuildPdfScopeOptionItem(option)))
            }
        };
        // Bound to the opposite condition from the grouping panel, so exactly one of the two
        // option sets is visible in any mode.
        transactionOptions.Bind(Visual.IsVisibleProperty, new Binding("IsTransactionsMode"));

        var expandCollapse = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                ToolbarButton("ExpandAllCommand", "Expand all categories", (Symbol)1318, "Expand All"),
                ToolbarButton("CollapseAllCommand", "Collapse all categories", (Symbol)1274, "Collapse All")
            }
        };
        // Expand and collapse use their own flag, IsExpandCollapseVisible, rather than a mode
        // flag, so the view model decides when they apply.
        expandCollapse.Bind(Visual.IsVisibleProperty, new Binding("IsExpandCollapseVisible"));

        var options = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { groupingPanel, transactionOptions, expandCollapse }
        };
        Grid.SetColumn(options, 0);

        var modeSwitch = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(2),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 2,
                Children =
                {
                    ModeButton(SpendingReportViewMode.Summary, "Summary view", "IsSummaryMode", (Symbol)507, "Summary"),
                    ModeButton(SpendingReportViewMode.Detail, "Detail view with expandable categories", "IsDetailMode", (Symbol)572, "Detail"),
                    ModeButton(SpendingReportViewMode.Transactions, "Transactions view: drill down to individual transactions", "IsTransactionsMode", (Symbol)1181, "Transactions")
                }
            }
        };
        Grid.SetColumn(modeSwitch, 1);
        // Bound through Resource so the switch background follows the theme.
        modeSwitch.Bind(Border.BackgroundProperty, Resource("BackgroundSecondaryBrush"));

        return new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            MinHeight = 32,
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children = { options, modeSwitch }
            }
        };
    }

    private static TextBlock OptionLabel(string text)
    {
        var label = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, FontSize = 12 };
        label.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));
        return label;
    }

    /// <summary>
    /// Items and selection are both bound by path, and the item template renders each option
    /// object; e.g. ("GroupingOptions", "SelectedGroupingOption", 180, ...) gives a picker at least
    /// 180 wide.
    /// </summary>
    private static ComboBox OptionComboBox(string itemsPath, string selectedPath, double minWidth, IDataTemplate itemTemplate)
    {
        var comboBox = new ComboBox { MinWidth = minWidth, FontSize = 12, ItemTemplate = itemTemplate };
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectedPath));
        return comboBox;
    }

    /// <summary>
    /// Icon and text both take TextSecondaryBrush through local bindings; the active-button styles
    /// in BuildLayout target these same two elements.
    /// </summary>
    private static StackPanel IconLabel(Symbol symbol, double iconSize, string text, double textSize)
    {
        var icon = new SymbolIcon { Symbol = symbol, FontSize = iconSize };
        icon.Bind(FAIconElement.ForegroundProperty, Resource("TextSecondaryBrush"));

        var label = new TextBlock { Text = text, FontSize = textSize, VerticalAlignment = VerticalAlignment.Center };
        label.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));

        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Children = { icon, label }
        };
    }

    /// <summary>
    /// A flat, transparent button whose command is resolved by path, with a 12-size icon and
    /// 11-size text, plus a tooltip.
    /// </summary>
    private static Button ToolbarButton(string commandPath, string tip, Symbol symbol, string label)
    {
        var button = new Button
        {
            Padding = new Thickness(6, 4),
            CornerRadius = new CornerRadius(4),
            Background = Brushes.Transparent,
            Content = IconLabel(symbol, 12, label, 11)
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        ToolTip.SetTip(button, tip);
        return button;
    }

    private static Button ModeButton(SpendingReportViewMode mode, string tip, string activePath, Symbol symbol, string label)
    {
        var button = new Button
        {
            CommandParameter = mode,
            Padding = new Thickness(8, 4),
            CornerRadius = new CornerRadius(4),
            Content = IconLabel(symbol, 14, label, 12)
        };
        button.Bind(Button.CommandProperty, new Binding("SetViewModeCommand"));
        ToolTip.SetTip(button, tip);
        button.Classes.Add("display-mode-btn");
        // BindClass adds "active" while the bound flag is true and removes it when false, which is
        // what the selectors registered in BuildLayout key on.
        button.BindClass("active", new Binding(activePath), null!);
        return button;
    }

    /// <summary>
    /// The summary section is a DataGrid over Rows. Its first column is an 8-wide indicator with no
    /// header, and sorting and resizing are disabled on it.
    /// </summary>
    private Control BuildSummarySection()
    {
        var grid = new DataGrid();
        grid.Classes.Add("report-datagrid");
        grid.Bind(DataGrid.ItemsSourceProperty, new Binding("Rows"));
        // Sorting is routed to OnDataGridSorting; each sortable column names its property in
        // SortMemberPath, e.g. the Amount header sorts by "Amount".
        grid.Sorting += OnDataGridSorting;
        // Selection changes reach OnRowSelected through AddHandler on the routed
        // SelectionChangedEvent.
        grid.AddHandler(DataGrid.SelectionChangedEvent, OnRowSelected);

        grid.Columns.Add(new DataGridTemplateColumn
        {
            Width = new DataGridLength(8),
            CanUserSort = false,
            CanUserResize = false,
            CellTemplate = new FuncDataTemplate<CategorySpendingRowViewModel>((row, _) => BuildRowIndicatorCell(row))
        });
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Category",
            Binding = new Binding("CategoryName"),
            SortMemberPath = "CategoryName",
            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
        });
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Amount",
            SortMemberPath = "Amount",
            Width = new DataGridLength(120),
            CellTemplate = new FuncDataTemplate<CategorySpendingRowViewModel>((row, _) => BuildAmountCell(row))
        });
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "%",
            SortMemberPath = "Percentage",
            Width = new DataGridLength(80),
            CellTemplate = new FuncDataTemplate<CategorySpendingRowViewModel>((row, _) => BuildPercentageCell(row))
        });
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Count",
            SortMemberPath = "TransactionCount",
            Width = new DataGridLength(80),
            CellTemplate = new FuncDataTemplate<CategorySpendingRowViewModel>((row, _) => BuildCountCell(row))
        });

        var section = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Children =
            {
                grid,
                EmptyMessage("Rows.Count"),
                GrandTotalRow(16),
                BuildSubcategoryPanel(),
                new TransactionDrilldownPanel { Margin = new Thickness(0, 8, 0, 0) }
            }
        };
        section.Bind(Visual.IsVisibleProperty, new Binding("IsSummaryMode"));
        return section;
    }

    /// <summary>
    /// The heading formats SelectedCategory.CategoryName, so a selected category named "Groceries"
    /// reads "Subcategories: Groceries".
    /// </summary>
    private Control BuildSubcategoryPanel()
    {
        var heading = new TextBlock { FontSize = 15, FontWeight = FontWeight.SemiBold };
        heading.Bind(TextBlock.TextProperty, new Binding("SelectedCategory.CategoryName") { StringFormat = "Subcategories: {0}" });
        heading.Bind(TextBlock.ForegroundProperty, Resource("TextPrimaryBrush"));

        var close = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(6),
            Content = new SymbolIcon { Symbol = (Symbol)112, FontSize = 16 }
        };
        Grid.SetColumn(close, 1);
        // The close button only invokes CloseSubcategoriesCommand; hiding the panel happens
        // through IsSubcategoryPanelVisible.
        close.Bind(Button.CommandProperty, new Binding("CloseSubcategoriesCommand"));

        var subcategories = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<SubcategorySpendingRowViewModel>((row, _) => BuildSubcategoryRow(row))
        };
        subcategories.Bind(ItemsControl.ItemsSourceProperty, new Binding("Subcategories"));

        var panel = new Border
        {
            BorderThickness = new Thickness(0, 2, 0, 0),
            Padding = new Thickness(20),
            Margin = new Thickness(0, 8, 0, 0),
            Child = new StackPanel
            {
                Children =
                {
                    new Grid
                    {
                        // "*,Auto" lets the heading take the free width and keeps the close button
                        // at its natural size on the right.
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Margin = new Thickness(0, 0, 0, 12),
                        Children = { heading, close }
                    },
                    subcategories
                }
            }
        };
        // Visibility comes from the view model, while the accent top border (thickness 2 on top
        // only) marks the panel as tied to the grid above.
        panel.Bind(Visual.IsVisibleProperty, new Binding("IsSubcategoryPanelVisible"));
        panel.Bind(Border.BackgroundProperty, Resource("BackgroundSecondaryBrush"));
        panel.Bind(Border.BorderBrushProperty, Resource("AccentPrimaryBrush"));
        return panel;
    }

    /// <summary>
    /// Both the detail and transactions sections bind the same DetailGroups collection; the
    /// delegate chooses how each group renders and may return null for a group.
    /// </summary>
    private Control BuildGroupSection(string visibilityPath, Func<CategoryDetailGroupViewModel, Control?> buildGroup)
    {
        var groups = new ItemsControl
        {
            ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
            {
                Setters = { new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch) }
            },
            ItemTemplate = new FuncDataTemplate<CategoryDetailGroupViewModel>((group, _) => buildGroup(group))
        };
        groups.Bind(ItemsControl.ItemsSourceProperty, new Binding("DetailGroups"));

        var section = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Children =
            {
                BuildColumnHeader(),
                groups,
                EmptyMessage("DetailGroups.Count"),
                GrandTotalRow(28)
            }
        };
        section.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return section;
    }

    private static Border BuildColumnHeader()
    {
        // Empty text blocks of width 16 and 4 reserve the expander and indicator space, so the
        // header labels sit above the matching cells of each group row.
        var expanderSpace = new TextBlock { Text = "", Width = 16 };
        Grid.SetColumn(expanderSpace, 0);

        var indicatorSpace = new TextBlock { Text = "", Width = 4 };
        Grid.SetColumn(indicatorSpace, 2);

        var header = new Border
        {
            Padding = new Thickness(8, 6),
            BorderThickness = new Thickness(0, 0, 0, 2),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto,*,120,80,80"),
                Children =
                {
                    expanderSpace,
                    indicatorSpace,
                    ColumnHeaderCell(3, "Category", false),
                    ColumnHeaderCell(4, "Amount", true),
                    ColumnHeaderCell(5, "%", true),
                    ColumnHeaderCell(6, "Count", true)
                }
            }
        };
        header.Bind(Border.BorderBrushProperty, Resource("BorderSubtleBrush"));
        return header;
    }

    private static TextBlock ColumnHeaderCell(int column, string text, bool rightAligned)
    {
        var cell = new TextBlock
        {
            Text = text,
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = rightAligned ? new Thickness(12, 0) : new Thickness(8, 0, 0, 0)
        };
        // Numeric headers are right-aligned with 12 margin on each side; Category gets only an 8
        // left margin.
        if (rightAligned)
        {
            cell.TextAlignment = TextAlignment.Right;
        }
        Grid.SetColumn(cell, column);
        cell.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));
        return cell;
    }

    private static TextBlock EmptyMessage(string countPath)
    {
        var message = new TextBlock
        {
            Text = EmptyMessageText,
            FontSize = 13,
            Margin = new Thickness(0, 16),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The same count-negation trick as in the summary grid: a count of 0 shows the message,
        // and any other count hides it.
        message.Bind(Visual.IsVisibleProperty, new Binding("!" + countPath));
        message.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));
        return message;
    }

    /// <summary>
    /// The grid "Auto,*,120,80,80" repeats the numeric column widths so the totals sit under the
    /// amount, % and count columns; leadingWidth shifts the label right by the width of each
    /// layout's leading columns.
    /// </summary>
    private static Border GrandTotalRow(double leadingWidth)
    {
        var spacer = new TextBlock { Text = "", Width = leadingWidth };
        Grid.SetColumn(spacer, 0);

        var label = new TextBlock
        {
            Text = "TOTAL SPENDING",
            FontWeight = FontWeight.Bold,
            FontSize = 13,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(label, 1);
        label.Bind(TextBlock.ForegroundProperty, Resource("TextPrimaryBrush"));

        var total = new TextBlock { FontWeight = FontWeight.Bold };
        Grid.SetColumn(total, 2);
        // "C" formats with the current culture's currency pattern, e.g. 1234.5 shows as $1,234.50
        // under en-US.
        total.Bind(TextBlock.TextProperty, new Binding("TotalSpending") { StringFormat = "C" });
        total.Classes.Add("report-amount");
        total.Bind(TextBlock.ForegroundProperty, Resource("SemanticNegativeBrush"));

        // The share is the literal "100%", not a bound value, and the count cell is left blank.
        var share = new TextBlock { Text = "100%", FontWeight = FontWeight.Bold };
        Grid.SetColumn(share, 3);
        share.Classes.Add("report-amount");
        share.Bind(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"));

        var count = new TextBlock { Text = "" };
        Grid.SetColumn(count, 4);
        count.Classes.Add("report-amount");

        var row = new Border
        {
            Padding = new Thickness(12, 10),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,120,80,80"),
                Children = { spacer, label, total, share, count }
            }
        };
        row.Classes.Add("report-grandtotal-row");
        return row;
    }

    /// <summary>
    /// A pie chart whose series come from ChartSeries and whose legend sits on the right, using the
    /// shared legend paint from ChartThemeDefaults; MinHeight 400 keeps the pie readable in short
    /// windows.
    /// </summary>
    private static Control BuildGraph()
    {
        var chart = new PieChart
        {
            LegendPosition = LegendPosition.Right,
            LegendTextPaint = ChartThemeDefaults.LegendTextPaint
        };
        chart.Bind(PieChart.SeriesProperty, new Binding("ChartSeries"));

        return new Border
        {
            Padding = new Thickness(24),
            MinHeight = 400,
            Child = chart
        };
    }
}
