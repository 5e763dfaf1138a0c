/*
 * Builds the profitability page's whole visual tree in code: a fixed header row above a scrolling
 * column that holds a loading message, an error panel, an empty state and four report sections.
 * Every element gets its data through name-based bindings resolved against the inherited
 * DataContext, so paths such as IsLoading, HasData, Channels or WaterfallSteps must match
 * properties on whatever object is assigned as DataContext. Colors come from resource keys through
 * SetResource instead of fixed brushes. The three report grids share CreateReportGrid and the
 * column factories, and their cell controls come from builder delegates passed per column.
 * BuildLayout is an instance method because CreateReportGrid attaches an instance Sorting handler;
 * the other builders are static.
 */
namespace RenlaRa.Desktop.Views.Marketplace;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Application.Marketplace.DTOs;

public partial class MarketplaceProfitabilityView : UserControl
{
    // The constructor is in MarketplaceProfitabilityView.axaml.cs.

    private void BuildLayout()
    {
        // Two rows: the header sizes to its content (Auto) and the scroll area takes the remaining
        // height (*), so the header stays put while the reports scroll.
        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        // Assigning Content replaces whatever the control held before, so a second call would
        // discard the first tree and build a new one.
        Content = root;

        // BuildHeader has already placed its border in row 0 via Grid.SetRow.
        root.Children.Add(BuildHeader());

        var scrollViewer = new ScrollViewer();
        // Without row 1 the scroll viewer would default to row 0 and overlap the header.
        Grid.SetRow(scrollViewer, 1);
        root.Children.Add(scrollViewer);

        var content = new StackPanel { Spacing = 24, Margin = new Thickness(24, 16) };
        scrollViewer.Content = content;

        var loading = new TextBlock
        {
            Text = "Loading...",
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 40)
        };
        // Loading, error and empty state are driven by separate flags, so more than one can show
        // at once; for example, the loading text and the empty state both appear while IsLoading
        // is true and HasData is false.
        loading.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));
        SetResource(loading, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        content.Children.Add(loading);

        content.Children.Add(BuildErrorPanel());
        content.Children.Add(BuildEmptyState());

        var channelSection = CreateSection("PER-CHANNEL PROFITABILITY");
        var channelGrid = CreateReportGrid("Channels");
        channelGrid.Columns.Add(CreateTextColumn("Channel", "ChannelName", new DataGridLength(1, DataGridLengthUnitType.Star)));
        // Template columns carry no Binding the grid could sort by, so the third argument names
        // the property used as SortMemberPath when header sorting is enabled.
        channelGrid.Columns.Add(CreateTemplateColumn("Gross Sales", 110, "GrossSales", BuildGrossSalesCell));
        channelGrid.Columns.Add(CreateTemplateColumn("Referral", 100, "ReferralFees", BuildReferralFeesCell));
        channelGrid.Columns.Add(CreateTemplateColumn("Fulfillment", 100, "FulfillmentFees", BuildFulfillmentFeesCell));
        channelGrid.Columns.Add(CreateTemplateColumn("Advertising", 100, "AdvertisingFees", BuildAdvertisingFeesCell));
        channelGrid.Columns.Add(CreateTemplateColumn("Storage", 90, "StorageFees", BuildStorageFeesCell));
        channelGrid.Columns.Add(CreateTemplateColumn("Other", 90, "OtherFees", BuildOtherFeesCell));
        channelGrid.Columns.Add(CreateTemplateColumn("Returns", 90, "Returns", BuildReturnsCell));
        channelGrid.Columns.Add(CreateTemplateColumn("Net Profit", 110, "NetProfit", BuildNetProfitCell));
        channelGrid.Columns.Add(CreateTemplateColumn("Margin", 80, "MarginPercent", BuildMarginCell));
        channelSection.Children.Add(channelGrid);
        // The totals card sits inside the channel section, so it is hidden together with the grid
        // whenever HasData is false.
        channelSection.Children.Add(BuildTotals());
        content.Children.Add(channelSection);

        var waterfallSection = CreateSection("FEE WATERFALL");
        var waterfallBorder = CreateCard();
        // The template ignores both of its arguments and calls BuildWaterfallStep once per
        // realized item; each item's control takes that WaterfallStepDto as its data context.
        var waterfall = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<WaterfallStepDto>((_, _) => BuildWaterfallStep())
        };
        waterfall.Bind(ItemsControl.ItemsSourceProperty, new Binding("WaterfallSteps"));
        waterfallBorder.Child = waterfall;
        waterfallSection.Children.Add(waterfallBorder);
        content.Children.Add(waterfallSection);

        var skuSection = CreateSection("PER-SKU PROFITABILITY");
        var skuGrid = CreateReportGrid("SkuProfitability");
        // Column resizing is turned on for the SKU and return grids only; the channel grid keeps
        // the DataGrid default.
        skuGrid.CanUserResizeColumns = true;
        // Inside a vertical StackPanel within a ScrollViewer the grid would otherwise grow to fit
        // every row, so this cap makes a long SKU list scroll inside the grid instead of
        // lengthening the page.
        skuGrid.MaxHeight = 400;
        skuGrid.Columns.Add(CreateTextColumn("SKU", "Sku", new DataGridLength(120)));
        skuGrid.Columns.Add(CreateTextColumn("Platform", "Platform", new DataGridLength(90)));
        skuGrid.Columns.Add(CreateTemplateColumn("Units", 60, "UnitsSold", BuildSkuUnitsCell));
        skuGrid.Columns.Add(CreateTemplateColumn("Revenue", 100, "Revenue", BuildSkuRevenueCell));
        skuGrid.Columns.Add(CreateTemplateColumn("Fees", 100, "Fees", BuildSkuFeesCell));
        skuGrid.Columns.Add(CreateTemplateColumn("COGS", 90, "TotalCogs", BuildSkuCogsCell));
        skuGrid.Columns.Add(CreateTemplateColumn("Net Profit", 100, "NetProfit", BuildSkuNetProfitCell));
        skuGrid.Columns.Add(CreateTemplateColumn("Profit/Unit", 90, "ProfitPerUnit", BuildSkuProfitPerUnitCell));
        skuSection.Children.Add(skuGrid);
        content.Children.Add(skuSection);

        var returnSection = CreateSection("RETURN IMPACT");
        var returnGrid = CreateReportGrid("ReturnImpact");
        returnGrid.CanUserResizeColumns = true;
        // The star-width Platform column absorbs whatever width the fixed columns leave over, as
        // the Channel column does in the first grid.
        returnGrid.Columns.Add(CreateTextColumn("Platform", "Platform", new DataGridLength(1, DataGridLengthUnitType.Star)));
        returnGrid.Columns.Add(CreateTemplateColumn("Orders", 80, "TotalOrders", BuildReturnOrdersCell));
        returnGrid.Columns.Add(CreateTemplateColumn("Returns", 80, "TotalReturns", BuildReturnCountCell));
        returnGrid.Columns.Add(CreateTemplateColumn("Return Rate", 100, "ReturnRate", BuildReturnRateCell));
        returnGrid.Columns.Add(CreateTemplateColumn("Refunded", 110, "RefundedAmount", BuildRefundedCell));
        returnGrid.Columns.Add(CreateTemplateColumn("Fees Lost", 110, "NonRefundedFeesLost", BuildFeesLostCell));
        returnSection.Children.Add(returnGrid);
        content.Children.Add(returnSection);
    }

    /// <summary>
    /// The header grid splits into a star column for the title block on the left and an Auto column
    /// for the action controls on the right.
    /// </summary>
    private static Border BuildHeader()
    {
        var header = new Border { Padding = new Thickness(24, 16) };
        Grid.SetRow(header, 0);
        SetResource(header, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Child = grid;

        var titles = new StackPanel { Spacing = 4 };
        Grid.SetColumn(titles, 0);
        var title = new TextBlock { Text = "Profitability", FontSize = 20, FontWeight = FontWeight.Bold };
        SetResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        titles.Children.Add(title);
        var subtitle = new TextBlock { Text = "Per-channel profitability and fee breakdown", FontSize = 13 };
        SetResource(subtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        titles.Children.Add(subtitle);
        grid.Children.Add(titles);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actions, 1);

        var startDate = new CalendarDatePicker { Watermark = "Start Date", Width = 140 };
        // TwoWay so a date picked here is written back to StartDate, not only displayed.
        startDate.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("StartDate") { Mode = BindingMode.TwoWay });
        actions.Children.Add(startDate);

        var endDate = new CalendarDatePicker { Watermark = "End Date", Width = 140 };
        endDate.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("EndDate") { Mode = BindingMode.TwoWay });
        actions.Children.Add(endDate);

        var update = new Button { Content = "Update" };
        update.Bind(Button.CommandProperty, new Binding("LoadReportCommand"));
        actions.Children.Add(update);

        // All three output buttons go through CreateExportButton so they share the same HasData
        // enable gate.
        actions.Children.Add(CreateExportButton("Export CSV", "ExportToCsvCommand"));
        actions.Children.Add(CreateExportButton("PDF", "ExportToPdfCommand"));
        actions.Children.Add(CreateExportButton("Print", "PrintCommand"));

        var allowSort = new CheckBox
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        // IsSortEnabled is the same path that every report grid binds to CanUserSortColumns in
        // CreateReportGrid.
        allowSort.Bind(CheckBox.IsCheckedProperty, new Binding("IsSortEnabled"));
        var allowSortText = new TextBlock
        {
            Text = "Allow Sort",
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        SetResource(allowSortText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        // Using a TextBlock as content, rather than a string, lets the label take the secondary
        // text brush and a smaller size.
        allowSort.Content = allowSortText;
        actions.Children.Add(allowSort);

        grid.Children.Add(actions);
        return header;
    }

    private static Button CreateExportButton(string text, string commandPath)
    {
        var button = new Button { Content = text };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        // Disabled while HasData is false, so no export or print can start from an empty report.
        button.Bind(InputElement.IsEnabledProperty, new Binding("HasData"));
        return button;
    }

    private static Border BuildErrorPanel()
    {
        var error = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            BorderThickness = new Thickness(1)
        };
        // Shown only while HasError is true; the message text itself comes from ErrorMessage
        // below.
        error.Bind(Visual.IsVisibleProperty, new Binding("HasError"));
        SetResource(error, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        SetResource(error, Border.BorderBrushProperty, "SemanticErrorBrush");

        var errorText = new TextBlock();
        errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        SetResource(errorText, TextBlock.ForegroundProperty, "SemanticErrorBrush");
        error.Child = errorText;
        return error;
    }

    private static Border BuildEmptyState()
    {
        var empty = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(40),
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 20)
        };
        // The leading "!" negates the bound value, so this panel is visible exactly when the
        // sections built by CreateSection, which bind HasData directly, are hidden.
        empty.Bind(Visual.IsVisibleProperty, new Binding("!HasData"));
        SetResource(empty, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        var panel = new StackPanel { Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center };
        var title = new TextBlock
        {
            Text = "No Settlement Data",
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        SetResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        panel.Children.Add(title);
        var hint = new TextBlock
        {
            Text = "Import settlements to see profitability data for the selected period.",
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        SetResource(hint, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        panel.Children.Add(hint);
        empty.Child = panel;
        return empty;
    }

    private static Border BuildTotals()
    {
        var totals = CreateCard();
        // Rebinding DataContext to Report.Total makes the value paths in CreateTotal resolve
        // against the total row instead of the page's data context.
        totals.Bind(StyledElement.DataContextProperty, new Binding("Report.Total"));

        // Five columns, one per figure; every panel is placed in row 0 by CreateTotal.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        grid.Children.Add(CreateTotal(0, "TOTAL GROSS", "GrossSales", "{0:C}", "SemanticSuccessBrush"));
        // Fees and returns get a literal minus prefix because they are deductions; with en-US
        // culture a value of 12.5 renders as "-$12.50".
        grid.Children.Add(CreateTotal(1, "TOTAL FEES", "TotalFees", "-{0:C}", "SemanticErrorBrush"));
        grid.Children.Add(CreateTotal(2, "RETURNS", "Returns", "-{0:C}", "SemanticWarningBrush"));
        grid.Children.Add(CreateTotal(3, "NET PROFIT", "NetProfit", "{0:C}", "TextPrimaryBrush"));
        // The percent sign is literal text and the value is not multiplied, unlike the "P" format;
        // 23.456 renders as "23.5%".
        grid.Children.Add(CreateTotal(4, "MARGIN", "MarginPercent", "{0:F1}%", "AccentPrimaryBrush"));
        totals.Child = grid;
        return totals;
    }

    /// <summary>
    /// Builds one caption-over-value stack; column picks its slot in the five-column totals grid,
    /// and format and valueBrush style the bound number.
    /// </summary>
    private static StackPanel CreateTotal(int column, string label, string valuePath, string format, string valueBrush)
    {
        var panel = new StackPanel { Spacing = 2 };
        Grid.SetColumn(panel, column);
        Grid.SetRow(panel, 0);

        var caption = new TextBlock { Text = label, FontSize = 10, FontWeight = FontWeight.SemiBold };
        SetResource(caption, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        panel.Children.Add(caption);

        var value = new TextBlock { FontSize = 18, FontWeight = FontWeight.Bold };
        // StringFormat is applied to the bound value, so the format strings passed from
        // BuildTotals must contain a single {0} placeholder.
        value.Bind(TextBlock.TextProperty, new Binding(valuePath) { StringFormat = format });
        SetResource(value, TextBlock.ForegroundProperty, valueBrush);
        panel.Children.Add(value);
        return panel;
    }

    /// <summary>
    /// Shared by the waterfall and totals blocks so both get the same rounded border, padding and
    /// themed colors.
    /// </summary>
    private static Border CreateCard()
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            BorderThickness = new Thickness(1)
        };
        SetResource(card, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        SetResource(card, Border.BorderBrushProperty, "BorderDefaultBrush");
        return card;
    }

    private static StackPanel CreateSection(string title)
    {
        var section = new StackPanel { Spacing = 12 };
        // Each section, its header included, is hidden while HasData is false, leaving the empty
        // state in its place.
        section.Bind(Visual.IsVisibleProperty, new Binding("HasData"));

        var header = new TextBlock { Text = title, FontSize = 12, FontWeight = FontWeight.SemiBold };
        SetResource(header, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        section.Children.Add(header);
        return section;
    }

    /// <summary>
    /// Not static because it subscribes the instance handler OnDataGridSorting; itemsPath is
    /// resolved against the view's data context.
    /// </summary>
    private DataGrid CreateReportGrid(string itemsPath)
    {
        var grid = new DataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8)
        };
        grid.Bind(DataGrid.ItemsSourceProperty, new Binding(itemsPath));
        // Header sorting is tied to the "Allow Sort" checkbox, so it is off unless IsSortEnabled is
        // true.
        grid.Bind(DataGrid.CanUserSortColumnsProperty, new Binding("IsSortEnabled"));
        // The style class lets stylesheets target only these report grids.
        grid.Classes.Add("report-datagrid");
        // The same handler receives the Sorting events of all three report grids, so any per-grid
        // behavior has to come from the sender.
        grid.Sorting += OnDataGridSorting;
        SetResource(grid, DataGrid.BorderBrushProperty, "BorderDefaultBrush");
        return grid;
    }

    /// <summary>
    /// Text columns bind directly to path, which is also what the grid sorts on, so they need no
    /// explicit SortMemberPath.
    /// </summary>
    private static DataGridTextColumn CreateTextColumn(string header, string path, DataGridLength width) =>
        new()
        {
            Header = header,
            Binding = new Binding(path),
            Width = width
        };

    /// <summary>
    /// Width is a fixed pixel size; the cell template calls buildCell for every realized cell, so
    /// each cell gets its own control with the row item as its data context.
    /// </summary>
    private static DataGridTemplateColumn CreateTemplateColumn(string header, double width, string sortMemberPath, Func<Control> buildCell) =>
        new()
        {
            Header = header,
            Width = new DataGridLength(width),
            SortMemberPath = sortMemberPath,
            CellTemplate = new FuncDataTemplate<object>((_, _) => buildCell())
        };

    /// <summary>
    /// A DynamicResourceExtension binding looks the key up from the element's place in the tree and
    /// updates the property if the resource changes, so brushes follow theme switches without
    /// rebuilding the layout.
    /// </summary>
    private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        target.Bind(property, new DynamicResourceExtension(key));
    }
}
