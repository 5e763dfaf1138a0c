/*
 * Builds the tax center screen entirely in code when the control is constructed: a fixed header
 * row with a tax-year picker and command buttons, and a scrolling body of status messages and
 * report sections. Every binding path resolves against the inherited DataContext, except inside
 * the reconciliation card, which rebinds its own context to the Reconciliation object. Visibility
 * is driven by three flags: IsLoading, HasError and HasData. HasData switches between the
 * empty-state panel and the four report sections, while loading and error messages show on their
 * own flags. All brushes come from BindResource, so colors follow resource changes at runtime.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceTaxCenterView : Avalonia.Controls.UserControl
{
    /// <summary>
    /// The whole visual tree is created here, so bindings start resolving once a DataContext is
    /// assigned to the control.
    /// </summary>
    public MarketplaceTaxCenterView()
    {
        BuildLayout();
    }

    private void BuildLayout()
    {
        // Row 0 sizes to the header's content, and row 1 takes the remaining height so only the
        // body scrolls.
        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        Content = root;

        // Header with title and toolbar
        var header = new Border { Padding = new Thickness(24, 16, 24, 16) };
        Grid.SetRow(header, 0);
        BindResource(header, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        root.Children.Add(header);

        // The star column lets the title take spare width and pushes the Auto-sized toolbar to the
        // right edge.
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Child = headerGrid;

        var titlePanel = new StackPanel { Spacing = 4 };
        Grid.SetColumn(titlePanel, 0);
        titlePanel.Children.Add(CreateText("Tax Center", 20, "TextPrimaryBrush", FontWeight.Bold));
        titlePanel.Children.Add(CreateText("1099-K reconciliation, sales tax, and Schedule C", 13, "TextSecondaryBrush"));
        headerGrid.Children.Add(titlePanel);

        var toolbar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(toolbar, 1);
        headerGrid.Children.Add(toolbar);

        var yearLabel = CreateText("Tax Year:", 13, "TextSecondaryBrush");
        yearLabel.VerticalAlignment = VerticalAlignment.Center;
        toolbar.Children.Add(yearLabel);

        var yearPicker = new ComboBox { Width = 100 };
        // The selected year only shows in the box when TaxYear equals one of the values in
        // AvailableTaxYears.
        yearPicker.Bind(ComboBox.ItemsSourceProperty, new Binding("AvailableTaxYears"));
        // TwoWay is needed so that picking a year writes back to TaxYear. The default for
        // SelectedItem may not push changes to the view model.
        yearPicker.Bind(ComboBox.SelectedItemProperty, new Binding("TaxYear") { Mode = BindingMode.TwoWay });
        toolbar.Children.Add(yearPicker);

        // Refresh passes false so it stays enabled with no data loaded, which lets the user load a
        // year from the empty state; the export and print buttons are disabled until HasData is
        // true.
        toolbar.Children.Add(CreateButton("Refresh", "LoadDataCommand", false));
        toolbar.Children.Add(CreateButton("Export CSV", "ExportToCsvCommand", true));
        toolbar.Children.Add(CreateButton("PDF", "ExportToPdfCommand", true));
        toolbar.Children.Add(CreateButton("Print", "PrintCommand", true));

        // Scrollable body
        var scroller = new ScrollViewer { Padding = new Thickness(24, 16, 24, 16) };
        Grid.SetRow(scroller, 1);
        root.Children.Add(scroller);

        var body = new StackPanel { Spacing = 24 };
        scroller.Content = body;

        // Loading and error visibility do not depend on HasData, so either can appear above the
        // empty state or the sections.
        var loading = CreateText("Loading tax data...", 14, "TextSecondaryBrush");
        loading.Bind(IsVisibleProperty, new Binding("IsLoading"));
        loading.HorizontalAlignment = HorizontalAlignment.Center;
        loading.Margin = new Thickness(0, 40, 0, 40);
        body.Children.Add(loading);

        // The error card uses the error brush for its border, where report cards use the default
        // border brush.
        var errorCard = CreateCard("SemanticErrorBrush");
        errorCard.Bind(IsVisibleProperty, new Binding("HasError"));
        var errorText = new TextBlock();
        errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        BindResource(errorText, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        errorCard.Child = errorText;
        body.Children.Add(errorCard);

        // Order here is the vertical order in the body; each entry is spaced 24 apart by the
        // StackPanel.
        body.Children.Add(CreateEmptyState());
        body.Children.Add(CreateReconciliationSection());
        body.Children.Add(CreatePlatformSection());
        body.Children.Add(CreateStateTaxSection());
        body.Children.Add(CreateScheduleCSection());
    }

    private static Control CreateEmptyState()
    {
        var emptyState = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(40),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 20, 0, 20)
        };
        // The leading "!" negates HasData, so this panel is visible exactly when every section
        // built by CreateSection is hidden.
        emptyState.Bind(IsVisibleProperty, new Binding("!HasData"));
        BindResource(emptyState, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        var panel = new StackPanel { Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center };
        emptyState.Child = panel;

        var title = CreateText("No Tax Data", 16, "TextPrimaryBrush", FontWeight.SemiBold);
        title.HorizontalAlignment = HorizontalAlignment.Center;
        panel.Children.Add(title);

        var hint = CreateText("Import settlements to generate 1099-K reconciliation and tax reports.", 13, "TextSecondaryBrush");
        hint.HorizontalAlignment = HorizontalAlignment.Center;
        panel.Children.Add(hint);

        return emptyState;
    }

    /// <summary>
    /// Builds a vertical statement that starts at gross sales, subtracts the four deductions, shows
    /// net revenue, and then lists the explained and unreconciled differences.
    /// </summary>
    private static Control CreateReconciliationSection()
    {
        var section = CreateSection("1099-K RECONCILIATION");

        var card = CreateCard("BorderDefaultBrush");
        // Rebinding DataContext scopes every row path below to the Reconciliation object, while
        // the section's own HasData binding still reads the outer context.
        card.Bind(DataContextProperty, new Binding("Reconciliation"));
        section.Children.Add(card);

        var rows = new StackPanel { Spacing = 8 };
        card.Child = rows;

        rows.Children.Add(CreateAmountRow("Gross Sales", "TextPrimaryBrush", "GrossSales", "{0:C}", "SemanticSuccessBrush", 14, FontWeight.Medium, FontWeight.SemiBold));
        // The "-{0:C}" format prefixes a minus sign to the stored value, so deductions are
        // expected as positive numbers; for example, 12.5 under a US culture reads "-$12.50".
        rows.Children.Add(CreateAmountRow("  Less: Marketplace Fees", "TextSecondaryBrush", "MarketplaceFees", "-{0:C}", "SemanticErrorBrush", 13));
        rows.Children.Add(CreateAmountRow("  Less: Refunds Issued", "TextSecondaryBrush", "RefundsIssued", "-{0:C}", "SemanticErrorBrush", 13));
        rows.Children.Add(CreateAmountRow("  Less: Sales Tax Collected by Platform", "TextSecondaryBrush", "SalesTaxCollectedByPlatform", "-{0:C}", "SemanticErrorBrush", 13));
        rows.Children.Add(CreateAmountRow("  Less: Shipping Reimbursements", "TextSecondaryBrush", "ShippingReimbursements", "-{0:C}", "SemanticErrorBrush", 13));
        // Adjustments use the plain currency format and a neutral brush because the value may
        // raise or lower the total.
        rows.Children.Add(CreateAmountRow("  Other Adjustments", "TextSecondaryBrush", "OtherAdjustments", "{0:C}", "TextPrimaryBrush", 13));
        rows.Children.Add(CreateSeparator());
        rows.Children.Add(CreateAmountRow("Net Revenue", "TextPrimaryBrush", "NetRevenue", "{0:C}", "TextPrimaryBrush", 16, FontWeight.Bold, FontWeight.Bold));
        rows.Children.Add(CreateSeparator());
        rows.Children.Add(CreateAmountRow("Difference Explained", "TextSecondaryBrush", "DifferenceExplained", "{0:C}", "TextSecondaryBrush", 12));
        // The warning brush and matching label and value weight make any remaining unreconciled
        // amount stand out from the explained difference above it.
        rows.Children.Add(CreateAmountRow("Unreconciled Amount", "TextPrimaryBrush", "UnreconciledAmount", "{0:C}", "SemanticWarningBrush", 12, FontWeight.Medium, FontWeight.Medium));

        return section;
    }

    /// <summary>
    /// Each template column receives a method group as its cell factory, and the sort member path
    /// keeps columns sortable even though they have no Binding.
    /// </summary>
    private Control CreatePlatformSection()
    {
        var section = CreateSection("PLATFORM BREAKDOWN");

        var grid = CreateDataGrid("PlatformBreakdowns");
        grid.Columns.Add(CreateTextColumn("Platform", "Platform"));
        grid.Columns.Add(CreateTemplateColumn("Gross 1099-K", 120, "Gross1099K", BuildGross1099KCell));
        grid.Columns.Add(CreateTemplateColumn("Fees", 100, "Fees", BuildFeesCell));
        grid.Columns.Add(CreateTemplateColumn("Refunds", 100, "Refunds", BuildRefundsCell));
        grid.Columns.Add(CreateTemplateColumn("Tax Collected", 110, "TaxCollected", BuildTaxCollectedCell));
        grid.Columns.Add(CreateTemplateColumn("Net Revenue", 120, "NetRevenue", BuildNetRevenueCell));
        section.Children.Add(grid);

        return section;
    }

    private Control CreateStateTaxSection()
    {
        var section = CreateSection("SALES TAX BY STATE");

        // Placing this note above the grid makes the warning appear before any state amounts.
        section.Children.Add(CreateNote("These amounts were collected and remitted by the marketplace under marketplace facilitator laws. They are NOT your income and should NOT appear on your Schedule C."));

        var grid = CreateDataGrid("SalesTaxSummary");
        // Inside the outer ScrollViewer the grid would otherwise get unbounded height, so this cap
        // limits a long list of states to 400 units and gives it its own scrolling.
        grid.MaxHeight = 400;
        grid.Columns.Add(CreateTextColumn("State", "State"));
        grid.Columns.Add(CreateTemplateColumn("Amazon", 100, "AmazonTax", BuildAmazonTaxCell));
        grid.Columns.Add(CreateTemplateColumn("Shopify", 100, "ShopifyTax", BuildShopifyTaxCell));
        grid.Columns.Add(CreateTemplateColumn("Etsy", 100, "EtsyTax", BuildEtsyTaxCell));
        grid.Columns.Add(CreateTemplateColumn("eBay", 100, "EBayTax", BuildEBayTaxCell));
        grid.Columns.Add(CreateTemplateColumn("Total", 110, "TotalTax", BuildTotalTaxCell));
        section.Children.Add(grid);

        return section;
    }

    private Control CreateScheduleCSection()
    {
        var section = CreateSection("SCHEDULE C LINES");

        section.Children.Add(CreateNote("This is a guide — verify with your tax professional. Amounts are based on settlement data only."));

        var card = CreateCard("BorderDefaultBrush");
        section.Children.Add(card);

        var lines = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ScheduleCLineDto>((_, _) => BuildScheduleCLineRow())
        };
        // The card keeps the outer DataContext, so ScheduleCLines is read from the same object as
        // HasData.
        lines.Bind(ItemsControl.ItemsSourceProperty, new Binding("ScheduleCLines"));
        card.Child = lines;

        return section;
    }

    /// <summary>
    /// Each section carries its own HasData binding, so all four sections appear and disappear
    /// together with the empty state showing in reverse.
    /// </summary>
    private static StackPanel CreateSection(string title)
    {
        var section = new StackPanel { Spacing = 12 };
        section.Bind(IsVisibleProperty, new Binding("HasData"));
        section.Children.Add(CreateText(title, 12, "TextSecondaryBrush", FontWeight.SemiBold));
        return section;
    }

    private static Border CreateCard(string borderBrushKey)
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            BorderThickness = new Thickness(1)
        };
        BindResource(card, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(card, Border.BorderBrushProperty, borderBrushKey);
        return card;
    }

    /// <summary>
    /// The 8-unit bottom margin adds to the section's 12-unit spacing, which separates the note
    /// more from the grid or card below it.
    /// </summary>
    private static Border CreateNote(string text)
    {
        var note = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12),
            Margin = new Thickness(0, 0, 0, 8)
        };
        BindResource(note, Border.BackgroundProperty, "BackgroundTertiaryBrush");

        var noteText = CreateText(text, 11, "TextSecondaryBrush");
        noteText.TextWrapping = TextWrapping.Wrap;
        note.Child = noteText;
        return note;
    }

    /// <summary>
    /// The label takes the star column and the value the Auto column, so amounts line up at the
    /// right edge of the card; a null weight leaves that text at the default weight.
    /// </summary>
    private static Grid CreateAmountRow(
        string label,
        string labelBrushKey,
        string valuePath,
        string valueFormat,
        string valueBrushKey,
        double fontSize,
        FontWeight? labelWeight = null,
        FontWeight? valueWeight = null)
    {
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var labelText = CreateText(label, fontSize, labelBrushKey, labelWeight);
        Grid.SetColumn(labelText, 0);
        row.Children.Add(labelText);

        var valueText = new TextBlock { FontSize = fontSize };
        if (valueWeight.HasValue)
            valueText.FontWeight = valueWeight.Value;
        Grid.SetColumn(valueText, 1);
        // StringFormat applies only to the bound value, so the label text is never formatted.
        valueText.Bind(TextBlock.TextProperty, new Binding(valuePath) { StringFormat = valueFormat });
        BindResource(valueText, TextBlock.ForegroundProperty, valueBrushKey);
        row.Children.Add(valueText);

        return row;
    }

    private static Separator CreateSeparator()
    {
        var separator = new Separator { Margin = new Thickness(0, 4, 0, 4) };
        BindResource(separator, Separator.BackgroundProperty, "BorderDefaultBrush");
        return separator;
    }

    private static DataGrid CreateDataGrid(string itemsPath)
    {
        // With AutoGenerateColumns off, only columns added by the caller appear, and IsReadOnly
        // prevents cell editing.
        var grid = new DataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8)
        };
        grid.Bind(DataGrid.ItemsSourceProperty, new Binding(itemsPath));
        // Sorting can be turned on or off for all grids through one view model flag.
        grid.Bind(DataGrid.CanUserSortColumnsProperty, new Binding("IsSortEnabled"));
        BindResource(grid, DataGrid.BorderBrushProperty, "BorderDefaultBrush");
        return grid;
    }

    private static DataGridTextColumn CreateTextColumn(string header, string path)
    {
        return new DataGridTextColumn
        {
            Header = header,
            Binding = new Binding(path),
            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
        };
    }

    private static DataGridTemplateColumn CreateTemplateColumn(string header, double width, string sortMemberPath, Func<Control> buildCell)
    {
        return new DataGridTemplateColumn
        {
            Header = header,
            Width = new DataGridLength(width),
            SortMemberPath = sortMemberPath,
            CellTemplate = new FuncDataTemplate<object>((_, _) => buildCell())
        };
    }

    private static Button CreateButton(string content, string commandPath, bool requiresData)
    {
        var button = new Button { Content = content };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        if (requiresData)
            button.Bind(Button.IsEnabledProperty, new Binding("HasData"));
        return button;
    }

    /// <summary>
    /// Text is set once as a literal, not bound; only the foreground is resource-bound.
    /// </summary>
    private static TextBlock CreateText(string text, double fontSize, string foregroundKey, FontWeight? fontWeight = null)
    {
        var textBlock = new TextBlock { Text = text, FontSize = fontSize };
        if (fontWeight.HasValue)
            textBlock.FontWeight = fontWeight.Value;
        BindResource(textBlock, TextBlock.ForegroundProperty, foregroundKey);
        return textBlock;
    }

    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
    {
        // A dynamic resource reference is re-evaluated when the resource changes, so a theme
        // switch recolors existing controls without rebuilding the layout.
        target.Bind(property, new DynamicResourceExtension(resourceKey));
    }
}
