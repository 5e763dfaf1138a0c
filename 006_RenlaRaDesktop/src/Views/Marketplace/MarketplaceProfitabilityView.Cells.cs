/*
 * Builds the cell controls that the profitability report's grids and fee waterfall show. Each
 * builder returns a new right-aligned TextBlock bound to a property of the row item. Most go
 * through BrushedCell, which adds a theme-tracking foreground to a NumberCell. The net-profit and
 * per-unit cells use CreateNetProfitCell instead, which colours the amount through a converter
 * taken from this view's resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Marketplace;

// The cell builders BuildLayout (MarketplaceProfitabilityView.PageLayout.cs) names for its grids,
// made from the amount cells of .AmountCellTemplates.cs and the margin cell of .MarketplaceRow.cs.
public partial class MarketplaceProfitabilityView
{
    private static Control BuildGrossSalesCell() => BrushedCell("GrossSales", "{0:C}", "SemanticSuccessBrush");
    private static Control BuildReferralFeesCell() => BrushedCell("ReferralFees", "{0:C}", "SemanticErrorBrush");
    private static Control BuildFulfillmentFeesCell() => BrushedCell("FulfillmentFees", "{0:C}", "SemanticErrorBrush");
    private static Control BuildAdvertisingFeesCell() => BrushedCell("AdvertisingFees", "{0:C}", "SemanticErrorBrush");
    private static Control BuildStorageFeesCell() => BrushedCell("StorageFees", "{0:C}", "SemanticErrorBrush");
    private static Control BuildOtherFeesCell() => BrushedCell("OtherFees", "{0:C}", "SemanticErrorBrush");
    private static Control BuildReturnsCell() => BrushedCell("Returns", "{0:C}", "SemanticErrorBrush");
    /// <summary>
    /// Instance rather than static, because CreateNetProfitCell looks up its converter on this
    /// view; a static builder could not call it.
    /// </summary>
    private Control BuildNetProfitCell() => CreateNetProfitCell("NetProfit");
    private static Control BuildMarginCell() => CreateMarginPercentCell();

    private static Control BuildSkuUnitsCell() => NumberCell("UnitsSold");
    private static Control BuildSkuRevenueCell() => BrushedCell("Revenue", "{0:C}", "SemanticSuccessBrush");
    private static Control BuildSkuFeesCell() => BrushedCell("Fees", "{0:C}", "SemanticErrorBrush");
    private static Control BuildSkuCogsCell() => BrushedCell("TotalCogs", "{0:C}", "SemanticErrorBrush");
    private Control BuildSkuNetProfitCell() => CreateNetProfitCell("NetProfit");
    private Control BuildSkuProfitPerUnitCell() => CreateNetProfitCell("ProfitPerUnit");

    private static Control BuildReturnOrdersCell() => NumberCell("TotalOrders");
    /// <summary>
    /// A null format shows the count through its default string conversion, so 7 reads "7".
    /// </summary>
    private static Control BuildReturnCountCell() => BrushedCell("TotalReturns", null, "SemanticWarningBrush");
    /// <summary>
    /// The literal percent sign means ReturnRate must already be scaled to 0–100, so 12.34 shows
    /// "12.3%".
    /// </summary>
    private static Control BuildReturnRateCell() => BrushedCell("ReturnRate", "{0:F1}%", "SemanticWarningBrush");
    private static Control BuildRefundedCell() => BrushedCell("RefundedAmount", "{0:C}", "SemanticErrorBrush");
    private static Control BuildFeesLostCell() => BrushedCell("NonRefundedFeesLost", "{0:C}", "SemanticErrorBrush");

    /// <summary>
    /// One step of the fee waterfall: its label, its amount and its share of gross sales.
    /// </summary>
    private static Control BuildWaterfallStep()
    {
        // The label takes whatever width is left; amount and share get fixed 120 and 80 pixel
        // columns, so their values line up from step to step.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,120,80"),
            Margin = new Thickness(0, 4)
        };

        var label = new TextBlock { FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Bind(TextBlock.ForegroundProperty, label.GetResourceObservable("TextPrimaryBrush"));
        grid.Children.Add(label);

        // Only text and alignment come from CreateAmountCell, so the amount keeps the inherited
        // foreground.
        var amount = CreateAmountCell("Amount");
        amount.FontWeight = FontWeight.Medium;
        Grid.SetColumn(amount, 1);
        grid.Children.Add(amount);

        var share = BrushedCell("PercentOfGross", "{0:F1}%", "TextSecondaryBrush");
        Grid.SetColumn(share, 2);
        grid.Children.Add(share);

        return grid;
    }

    /// <summary>
    /// With the default null format, the value shows through its own string conversion.
    /// </summary>
    private static TextBlock NumberCell(string path, string? format = null)
    {
        var cell = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        cell.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = format });
        return cell;
    }

    private static TextBlock BrushedCell(string path, string? format, string brushKey)
    {
        var cell = NumberCell(path, format);
        // The observable re-reads the brush on theme changes, and it resolves only once the cell
        // is in a tree that holds the key.
        cell.Bind(TextBlock.ForegroundProperty, cell.GetResourceObservable(brushKey));
        return cell;
    }
}
