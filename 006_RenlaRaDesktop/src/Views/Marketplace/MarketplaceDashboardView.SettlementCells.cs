/*
 * Builds in code the cell controls for the settlement grid's columns: right-aligned TextBlocks
 * bound to a property of the row item, plus a View button per row. Currency cells use the "{0:C}"
 * format. Net amounts and payouts are coloured by an AmountToBrushConverter resource, while gross
 * sales and fees use fixed theme brushes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceDashboardView : UserControl
{
    // The constructor is in MarketplaceDashboardView.Layout.cs.

    private async void OnRequestRefresh(object? sender, EventArgs e)
    {
        // Does nothing when the DataContext is not the dashboard view model, such as before one is
        // set.
        if (DataContext is MarketplaceDashboardViewModel vm)
            await vm.LoadDataCommand.ExecuteAsync(null);
    }

    private Control BuildNetAmountCell() => CreateSignedAmountCell("NetAmount");

    private Control BuildOrderCountCell() => CreateRightAlignedCell("OrderCount", null);

    private Control BuildUnitsSoldCell() => CreateRightAlignedCell("UnitsSold", null);

    private Control BuildGrossSalesCell() => CreateBrushedAmountCell("GrossSales", "SemanticSuccessBrush");

    private Control BuildFeesCell() => CreateBrushedAmountCell("Fees", "SemanticErrorBrush");

    private Control BuildNetPayoutCell() => CreateSignedAmountCell("NetPayout");

    private Control BuildViewDetailsButton()
    {
        var button = new Button
        {
            Content = "View",
            FontSize = 11,
            Padding = new Thickness(10, 3, 10, 3),
            Margin = new Thickness(6, 2, 6, 2),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The cell's DataContext is the row item, so the command is found on the DataContext of
        // the nearest enclosing DataGrid.
        button.Bind(Button.CommandProperty, new Binding("DataContext.ViewSettlementCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(DataGrid)
            }
        });
        // An empty-path binding passes the row item itself as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    }

    private static TextBlock CreateRightAlignedCell(string path, string? format)
    {
        var textBlock = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        // With a null format the value is shown by its default string conversion.
        textBlock.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = format });
        return textBlock;
    }

    private TextBlock CreateSignedAmountCell(string path)
    {
        var textBlock = CreateRightAlignedCell(path, "{0:C}");
        // The converter is looked up once, when the cell is built; if the key is missing or is not
        // a converter, the binding has none.
        textBlock.Bind(TextBlock.ForegroundProperty, new Binding(path)
        {
            Converter = this.FindResource("AmountToBrushConverter") as IValueConverter
        });
        return textBlock;
    }

    private static TextBlock CreateBrushedAmountCell(string path, string brushKey)
    {
        var textBlock = CreateRightAlignedCell(path, "{0:C}");
        // Tracking the resource through the TextBlock's own lookup keeps the colour in step when
        // the theme resource changes, and lets this method stay static.
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable(brushKey));
        return textBlock;
    }
}
