/*
 * Builds the whole category tools dialog in code as a rounded, themed frame around a three-row
 * grid: header, tab control and footer. Every control is wired by path-based bindings that resolve
 * against the inherited data context. The two tabs rebind their own data context to the
 * PayeeConsistencyTab and BatchReassignTab objects, while the header and footer stay on the root
 * context. Shared static helpers build the selection bars, loading bars, captions and buttons.
 * BindResource attaches theme brushes as dynamic resources. The footer puts each tab's undo and
 * apply buttons in shared cells and chooses between them with the active-tab flags.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Categories;

namespace RenlaRa.Desktop.Views.Categories;

public partial class CategoryToolsDialog : UserControl
{
    /// <summary>
    /// The tree is built at once, but its string bindings produce values only after a DataContext
    /// is set on this control or inherited from a parent.
    /// </summary>
    public CategoryToolsDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The root rows are Auto,*,Auto, so the header and footer size to their content and the tabs
    /// take the remaining height. Each factory sets its own Grid.Row (0, 1 and 2), so the order of
    /// the Children initializer does not decide placement.
    /// </summary>
    private void InitializeComponent()
    {
        AutomationProperties.SetAutomationId(this, "CategoryToolsDialog");
        AutomationProperties.SetName(this, "Category Tools");

        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Children =
            {
                CreateHeader(),
                CreateTabs(),
                CreateFooter()
            }
        };

        var frame = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            BoxShadow = BoxShadows.Parse("0 8 32 0 #40000000"),
            MinWidth = 1000,
            Child = root
        };
        BindResource(frame, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        BindResource(frame, Border.BorderBrushProperty, "BorderDefaultBrush");

        Content = frame;
    }

    /// <summary>
    /// Header columns are Auto,*,Auto,12,Auto,12,Auto. Column 0 holds the title and the star column
    /// 1 pushes the rest to the right. Column 2 holds the Show panel, 4 the refresh button and 6
    /// the close button, with 3 and 5 acting as 12-pixel gaps.
    /// </summary>
    private Control CreateHeader()
    {
        var titleIcon = new SymbolIcon { Symbol = Symbol.Wrench, FontSize = 20 };
        // SymbolIcon takes its brush through the FAIconElement foreground property, so the theme
        // brush is bound there rather than on a TextBlock property.
        BindResource(titleIcon, FAIconElement.ForegroundProperty, "TextPrimaryBrush");

        var title = new TextBlock { Text = "Category Tools", FontSize = 20, FontWeight = FontWeight.SemiBold };
        BindResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");

        var titlePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Children = { titleIcon, title }
        };
        Grid.SetColumn(titlePanel, 0);

        var showCombo = new ComboBox { MinWidth = 110, FontSize = 12 };
        // The header is outside both tabs, so UsageFilterOptions and SelectedUsageFilter resolve
        // against the dialog's root data context.
        showCombo.Bind(ItemsControl.ItemsSourceProperty, new Binding("UsageFilterOptions"));
        // Selection is by index, so the order of UsageFilterOptions must match how SelectedUsageFilter
        // is interpreted.
        showCombo.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("SelectedUsageFilter"));

        var showPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { CreateInlineLabel("Show:"), showCombo }
        };
        Grid.SetColumn(showPanel, 2);

        // Refresh and close bind to command paths on the root context through CreateIconButton.
        // Close here and the footer's Close button both bind to the same CloseCommand path.
        var refreshButton = CreateIconButton("RefreshCommand", Symbol.ArrowSync);
        ToolTip.SetTip(refreshButton, "Refresh");
        Grid.SetColumn(refreshButton, 4);

        var closeButton = CreateIconButton("CloseCommand", Symbol.Dismiss);
        Grid.SetColumn(closeButton, 6);

        var header = new Border
        {
            CornerRadius = new CornerRadius(12, 12, 0, 0),
            Padding = new Thickness(24, 20),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,12,Auto,12,Auto"),
                Children = { titlePanel, showPanel, refreshButton, closeButton }
            }
        };
        BindResource(header, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(header, Border.BorderBrushProperty, "BorderDefaultBrush");
        // The top-only 12-pixel corner radius matches the frame's corners, so the secondary
        // background does not poke past the rounded border.
        Grid.SetRow(header, 0);
        return header;
    }

    /// <summary>
    /// The order of Items.Add fixes the index that SelectedTabIndex refers to: 0 is Category
    /// Consistency and 1 is Batch Reassign. Inserting a tab earlier shifts both.
    /// </summary>
    private Control CreateTabs()
    {
        var tabs = new TabControl { Margin = new Thickness(24, 16, 24, 0) };
        tabs.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("SelectedTabIndex"));
        tabs.Items.Add(new TabItem { Header = "Category Consistency", Content = CreateConsistencyTab() });
        tabs.Items.Add(new TabItem { Header = "Batch Reassign", Content = CreateBatchReassignTab() });
        Grid.SetRow(tabs, 1);
        return tabs;
    }

    /// <summary>
    /// Rows are Auto,*,Auto. Filters and status sit in row 0. The loading bar and the results
    /// scroller share row 1 and swap in and out through IsLoading and !IsLoading. The selection bar
    /// takes row 2.
    /// </summary>
    private Control CreateConsistencyTab()
    {
        var status = new TextBlock { FontSize = 13 };
        status.Bind(TextBlock.TextProperty, new Binding("ReportSummary"));
        BindResource(status, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var payeeFilter = new TextBox { Watermark = "Search payee...", FontSize = 12 };
        payeeFilter.Bind(TextBox.TextProperty, new Binding("PayeeSearchText") { Mode = BindingMode.TwoWay });
        Grid.SetColumn(payeeFilter, 0);

        var categoryFilter = new TextBox { Watermark = "Search category...", FontSize = 12 };
        categoryFilter.Bind(TextBox.TextProperty, new Binding("CategorySearchText") { Mode = BindingMode.TwoWay });
        Grid.SetColumn(categoryFilter, 2);

        // The spinner keeps its value between 2 and 20 in whole steps of 1, and the "0" format
        // hides decimals, so it displays 3 rather than 3.0.
        var minimum = new NumericUpDown
        {
            Minimum = 2,
            Maximum = 20,
            Increment = 1,
            FormatString = "0",
            Width = 80,
            FontSize = 12
        };
        minimum.Bind(NumericUpDown.ValueProperty, new Binding("MinCategoryCount"));

        var minimumPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { CreateInlineLabel("Min:"), minimum }
        };
        Grid.SetColumn(minimumPanel, 4);

        var sortCombo = new ComboBox { MinWidth = 140, FontSize = 12 };
        sortCombo.Bind(ItemsControl.ItemsSourceProperty, new Binding("SortOptions"));
        sortCombo.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("SelectedSortIndex"));

        var sortPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { CreateInlineLabel("Sort:"), sortCombo }
        };
        Grid.SetColumn(sortPanel, 6);

        var clearButton = new Button
        {
            Padding = new Thickness(8, 6),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Content = new TextBlock { Text = "Clear" }
        };
        clearButton.Bind(Button.CommandProperty, new Binding("ClearFiltersCommand"));
        Grid.SetColumn(clearButton, 8);

        // Columns are *,8,*,8,Auto,8,Auto,8,Auto. The two search boxes split the leftover width
        // equally, the Min, Sort and Clear controls size to content, and every odd column is an
        // 8-pixel spacer.
        var filters = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,8,*,8,Auto,8,Auto,8,Auto"),
            Children = { payeeFilter, categoryFilter, minimumPanel, sortPanel, clearButton }
        };

        var top = new StackPanel
        {
            Spacing = 8,
            Margin = new Thickness(0, 0, 0, 12),
            Children = { status, filters }
        };
        Grid.SetRow(top, 0);

        var progress = CreateLoadingBar();
        Grid.SetRow(progress, 1);

        // FuncDataTemplate<PayeeConsistencyRowViewModel> matches only items of that type, so each
        // entry in Rows must be that view model to be rendered through BuildPayeeConsistencyRow.
        var rows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<PayeeConsistencyRowViewModel>((row, _) => BuildPayeeConsistencyRow(row))
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));

        var scroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = rows
        };
        // The "!" prefix negates IsLoading, so the scroller hides exactly while the loading bar in
        // the same row is shown.
        scroller.Bind(Visual.IsVisibleProperty, new Binding("!IsLoading"));
        Grid.SetRow(scroller, 1);

        // The selection bar's command and summary paths resolve against this tab's context once it
        // is rebound below, so PayeeConsistencyTab must expose SelectAllCommand, SelectNoneCommand
        // and SelectionSummary.
        var selectionBar = CreateSelectionBar();
        Grid.SetRow(selectionBar, 2);

        var tab = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 12, 0, 0),
            Children = { top, progress, scroller, selectionBar }
        };
        // Every binding inside this tab resolves against the PayeeConsistencyTab object instead of the
        // dialog's own data context. Paths such as "ReportSummary", "Rows" and "IsLoading"
        // therefore refer to members of PayeeConsistencyTab. The footer does not inherit this, so it
        // uses dotted paths like "PayeeConsistencyTab.UndoLastCommand".
        tab.Bind(StyledElement.DataContextProperty, new Binding("PayeeConsistencyTab"));
        return tab;
    }

    /// <summary>
    /// Rows are Auto,Auto,*,Auto,Auto: filters, search summary, then the loading bar and
    /// transaction grid sharing the star row, then the selection bar and the target-category row.
    /// </summary>
    private Control CreateBatchReassignTab()
    {
        // The source picker turns on the control's no-category entry, while the target picker
        // below turns it off. The two pickers also read separate lookup lists,
        // FromCategoryLookupItems and ToCategoryLookupItems.
        var fromCategory = new CategoryAutoComplete
        {
            Watermark = "Any category...",
            IncludeNoCategoryOption = true
        };
        fromCategory.Bind(CategoryAutoComplete.CategoriesProperty, new Binding("FromCategoryLookupItems"));
        fromCategory.Bind(CategoryAutoComplete.SelectedCategoryIdProperty, new Binding("FromCategoryId"));
        var fromPanel = CreateFieldPanel("From Category (in use)", fromCategory);
        Grid.SetColumn(fromPanel, 0);

        var payeeSearch = new TextBox
        {
            Watermark = "Search payee...",
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        payeeSearch.Bind(TextBox.TextProperty, new Binding("PayeeSearch") { Mode = BindingMode.TwoWay });
        var payeePanel = CreateFieldPanel("Payee Search", payeeSearch);
        Grid.SetColumn(payeePanel, 2);

        // SelectedDate is a nullable DateTime, so clearing a picker pushes null into StartDate or
        // EndDate through the two-way binding.
        var startDate = new CalendarDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        startDate.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("StartDate") { Mode = BindingMode.TwoWay });
        var startPanel = CreateFieldPanel("Start Date", startDate);
        Grid.SetColumn(startPanel, 4);

        var endDate = new CalendarDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        endDate.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("EndDate") { Mode = BindingMode.TwoWay });
        var endPanel = CreateFieldPanel("End Date", endDate);
        Grid.SetColumn(endPanel, 6);

        // Bottom alignment lines the button up with the input boxes, which sit below their
        // captions in the neighbouring field panels.
        var searchButton = new Button
        {
            Padding = new Thickness(16, 8),
            VerticalAlignment = VerticalAlignment.Bottom,
            Content = CreateIconTextContent(Symbol.Search, "Search")
        };
        searchButton.Bind(Button.CommandProperty, new Binding("SearchCommand"));
        searchButton.Classes.Add("accent");
        Grid.SetColumn(searchButton, 8);

        // Same spacer pattern as the consistency filters but with 12-pixel gaps. The category and
        // payee fields share the free width, and the date pickers and button size to content.
        var filters = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,12,*,12,Auto,12,Auto,12,Auto"),
            Margin = new Thickness(0, 0, 0, 12),
            Children = { fromPanel, payeePanel, startPanel, endPanel, searchButton }
        };
        Grid.SetRow(filters, 0);

        var status = new TextBlock { FontSize = 13, Margin = new Thickness(0, 0, 0, 8) };
        status.Bind(TextBlock.TextProperty, new Binding("SearchSummary"));
        BindResource(status, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        Grid.SetRow(status, 1);

        var progress = CreateLoadingBar();
        Grid.SetRow(progress, 2);

        // Columns are declared by hand because AutoGenerateColumns is off. IsReadOnly must stay
        // false, or the checkbox column could not change IsSelected.
        var transactions = new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserReorderColumns = false,
            CanUserResizeColumns = true,
            CanUserSortColumns = true,
            IsReadOnly = false,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            MinHeight = 200
        };
        transactions.Bind(DataGrid.ItemsSourceProperty, new Binding("Transactions"));
        BindResource(transactions, TemplatedControl.BorderBrushProperty, "BorderDefaultBrush");
        transactions.Bind(Visual.IsVisibleProperty, new Binding("!IsLoading"));

        // The unlabeled 40-pixel column edits each row's IsSelected. Select All and Select None in
        // the selection bar work through the tab's commands.
        transactions.Columns.Add(new DataGridCheckBoxColumn
        {
            Header = "",
            Binding = new Binding("IsSelected"),
            Width = new DataGridLength(40)
        });
        transactions.Columns.Add(new DataGridTextColumn
        {
            Header = "Date",
            Binding = new Binding("Date"),
            Width = new DataGridLength(100)
        });
        transactions.Columns.Add(new DataGridTextColumn
        {
            Header = "Payee",
            Binding = new Binding("PayeeDisplayName"),
            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
        });
        // Template columns have no binding to sort on, so SortMemberPath supplies one. Without it,
        // clicking this header would not sort even though CanUserSortColumns is true.
        transactions.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Amount",
            Width = new DataGridLength(110),
            SortMemberPath = "Amount",
            CellTemplate = new FuncDataTemplate<TransactionForReassignmentRowViewModel>((row, _) => BuildAmountCell(row))
        });
        // Sorting uses CurrentCategoryName even though the cell's look comes from
        // BuildCurrentCategoryCell.
        transactions.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Current Category",
            Width = new DataGridLength(180),
            SortMemberPath = "CurrentCategoryName",
            CellTemplate = new FuncDataTemplate<TransactionForReassignmentRowViewModel>((row, _) => BuildCurrentCategoryCell(row))
        });
        // The grid shares row 2 with the loading bar, and the !IsLoading binding above hides it
        // while loading.
        Grid.SetRow(transactions, 2);

        var selectionBar = CreateSelectionBar();
        Grid.SetRow(selectionBar, 3);

        var targetLabel = new TextBlock
        {
            Text = "New Category:",
            FontSize = 13,
            FontWeight = FontWeight.Medium,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(targetLabel, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        Grid.SetColumn(targetLabel, 0);

        // MinWidth 350 keeps the target picker usable even though its Auto column would otherwise
        // shrink it to its content.
        var targetCategory = new CategoryAutoComplete
        {
            Watermark = "Search target category...",
            IncludeNoCategoryOption = false,
            MinWidth = 350
        };
        targetCategory.Bind(CategoryAutoComplete.CategoriesProperty, new Binding("ToCategoryLookupItems"));
        targetCategory.Bind(CategoryAutoComplete.SelectedCategoryIdProperty, new Binding("ToCategoryId"));
        Grid.SetColumn(targetCategory, 2);

        var targetRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,12,Auto"),
            Margin = new Thickness(0, 4, 0, 0),
            Children = { targetLabel, targetCategory }
        };
        Grid.SetRow(targetRow, 4);

        var tab = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto,Auto"),
            Margin = new Thickness(0, 12, 0, 0),
            Children = { filters, status, progress, transactions, selectionBar, targetRow }
        };
        // Rebinding the data context here points every path in this tab at BatchReassignTab. This
        // includes the shared selection bar and loading bar. The footer stays on the root context
        // and reaches this object through "BatchReassignTab." paths.
        tab.Bind(StyledElement.DataContextProperty, new Binding("BatchReassignTab"));
        return tab;
    }

    /// <summary>
    /// Footer columns are Auto,8,Auto,*,Auto,12,Auto. Both undo buttons occupy column 0 and both
    /// apply buttons column 2. The active-tab flags decide which button of each pair shows. Close
    /// sits in column 4, and columns 5 and 6 stay empty.
    /// </summary>
    private Control CreateFooter()
    {
        var consistencyUndo = new Button
        {
            Padding = new Thickness(12, 8),
            Content = CreateIconTextContent(Symbol.ArrowUndo, "Undo Last")
        };
        // The footer is not inside either tab, so it reaches each tab's commands with dotted paths
        // from the root context.
        consistencyUndo.Bind(Button.CommandProperty, new Binding("PayeeConsistencyTab.UndoLastCommand"));
        // Undo for fixes is shown when PayeeConsistencyTab.CanUndo is true and the consistency tab
        // is selected.
        consistencyUndo.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings = { new Binding("IsPayeeConsistencyTabActive"), new Binding("PayeeConsistencyTab.CanUndo") }
        });
        // This shares column 0 with the batch undo button. Its visibility binding is what keeps
        // the two from stacking when only one tab is active.
        Grid.SetColumn(consistencyUndo, 0);

        var batchUndo = new Button
        {
            Padding = new Thickness(12, 8),
            Content = CreateIconTextContent(Symbol.ArrowUndo, "Undo Last")
        };
        batchUndo.Bind(Button.CommandProperty, new Binding("BatchReassignTab.UndoLastCommand"));
        // BoolConverters.And yields true only when every input is true. With
        // IsBatchReassignTabActive true and BatchReassignTab.CanUndo false, the result is false
        // and the button is hidden.
        batchUndo.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings = { new Binding("IsBatchReassignTabActive"), new Binding("BatchReassignTab.CanUndo") }
        });
        // This also sits in column 0. Its visibility depends on BatchReassignTab.CanUndo and on
        // which tab is selected.
        Grid.SetColumn(batchUndo, 0);

        var applyFixes = new Button
        {
            Padding = new Thickness(16, 8),
            Content = CreateIconTextContent(Symbol.Checkmark, "Apply Fixes")
        };
        applyFixes.Bind(Button.CommandProperty, new Binding("PayeeConsistencyTab.ApplyFixesCommand"));
        // Visibility follows only the tab flag. Whether the button can be pressed is left to the
        // bound command, since a Button disables itself when its command cannot execute.
        applyFixes.Bind(Visual.IsVisibleProperty, new Binding("IsPayeeConsistencyTabActive"));
        applyFixes.Classes.Add("accent");
        Grid.SetColumn(applyFixes, 2);

        var applyReassign = new Button
        {
            Padding = new Thickness(16, 8),
            Content = CreateIconTextContent(Symbol.Checkmark, "Apply")
        };
        applyReassign.Bind(Button.CommandProperty, new Binding("BatchReassignTab.ApplyCommand"));
        applyReassign.Bind(Visual.IsVisibleProperty, new Binding("IsBatchReassignTabActive"));
        applyReassign.Classes.Add("accent");
        // This shares column 2 with Apply Fixes and is told apart from it only by
        // IsBatchReassignTabActive.
        Grid.SetColumn(applyReassign, 2);

        var closeButton = new Button
        {
            Padding = new Thickness(16, 8),
            Content = new TextBlock { Text = "Close" }
        };
        closeButton.Bind(Button.CommandProperty, new Binding("CloseCommand"));
        Grid.SetColumn(closeButton, 4);

        var footer = new Border
        {
            CornerRadius = new CornerRadius(0, 0, 12, 12),
            Padding = new Thickness(24, 16),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto,*,Auto,12,Auto"),
                Children = { consistencyUndo, batchUndo, applyFixes, applyReassign, closeButton }
            }
        };
        BindResource(footer, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(footer, Border.BorderBrushProperty, "BorderDefaultBrush");
        // The footer's bottom-only corner radius and top border mirror the header, closing off the
        // frame's rounded shape.
        Grid.SetRow(footer, 2);
        return footer;
    }

    /// <summary>
    /// Each call returns a new grid, which is required because a control can have only one parent.
    /// It sets no data context of its own, so its three paths resolve against whichever tab context
    /// it is placed under.
    /// </summary>
    private static Grid CreateSelectionBar()
    {
        var selectAll = new Button
        {
            Padding = new Thickness(8, 4),
            FontSize = 12,
            Content = new TextBlock { Text = "Select All" }
        };
        selectAll.Bind(Button.CommandProperty, new Binding("SelectAllCommand"));
        Grid.SetColumn(selectAll, 0);

        var selectNone = new Button
        {
            Padding = new Thickness(8, 4),
            FontSize = 12,
            Content = new TextBlock { Text = "Select None" }
        };
        selectNone.Bind(Button.CommandProperty, new Binding("SelectNoneCommand"));
        Grid.SetColumn(selectNone, 2);

        var summary = new TextBlock { FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
        summary.Bind(TextBlock.TextProperty, new Binding("SelectionSummary"));
        BindResource(summary, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        Grid.SetColumn(summary, 4);

        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto,*,Auto"),
            Margin = new Thickness(0, 8, 0, 4),
            Children = { selectAll, selectNone, summary }
        };
    }

    /// <summary>
    /// The bar has no data context of its own. The same IsLoading path therefore reads
    /// PayeeConsistencyTab.IsLoading in one tab and BatchReassignTab.IsLoading in the other.
    /// </summary>
    private static ProgressBar CreateLoadingBar()
    {
        var progress = new ProgressBar
        {
            IsIndeterminate = true,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 4)
        };
        progress.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));
        return progress;
    }

    /// <summary>
    /// Stacks a small secondary-colored caption above the given field with 4 pixels between them,
    /// giving the batch filters a consistent label layout.
    /// </summary>
    private static StackPanel CreateFieldPanel(string label, Control field)
    {
        var caption = new TextBlock { Text = label, FontSize = 12, FontWeight = FontWeight.Medium };
        BindResource(caption, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        return new StackPanel
        {
            Spacing = 4,
            Children = { caption, field }
        };
    }

    /// <summary>
    /// Used for the Show:, Min: and Sort: prefixes. It is centered vertically so it lines up with
    /// the combo box or spinner beside it.
    /// </summary>
    private static TextBlock CreateInlineLabel(string text)
    {
        var label = new TextBlock
        {
            Text = text,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(label, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        return label;
    }

    /// <summary>
    /// The transparent background keeps the icon button blended into the header. The command path
    /// is bound like any other, so it resolves against the data context the button ends up under.
    /// </summary>
    private static Button CreateIconButton(string commandPath, Symbol symbol)
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(8),
            Content = new SymbolIcon { Symbol = symbol, FontSize = 18 }
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Builds button content with a 14-point icon beside a text label, shared by Search, Undo Last,
    /// Apply Fixes and Apply.
    /// </summary>
    private static StackPanel CreateIconTextContent(Symbol symbol, string text)
    {
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children =
            {
                new SymbolIcon { Symbol = symbol, FontSize = 14 },
                new TextBlock { Text = text }
            }
        };
    }

    /// <summary>
    /// Binding through DynamicResourceExtension looks the key up from the control's place in the
    /// tree. The brush then follows later changes to that resource, such as a theme switch, without
    /// rebuilding the controls.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
    {
        target.Bind(property, new DynamicResourceExtension(resourceKey));
    }
}
