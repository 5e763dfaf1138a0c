using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Marketplace;

// The cell and row builders BuildLayout (MarketplaceTaxCenterView.Layout.cs) names, made from
// the amount cells of .AmountCells.cs and the Schedule C row of .ScheduleCRows.cs.
public partial class MarketplaceTaxCenterView
{
    private Control BuildGross1099KCell() => CreateSuccessAmountCell("Gross1099K");
    private Control BuildFeesCell() => CreateErrorAmountCell("Fees");
    private Control BuildRefundsCell() => CreateErrorAmountCell("Refunds");
    private Control BuildTaxCollectedCell() => CreateAmountCell("TaxCollected");
    private Control BuildNetRevenueCell() => CreateSignedAmountCell("NetRevenue");

    private Control BuildAmazonTaxCell() => CreateAmountCell("AmazonTax");
    private Control BuildShopifyTaxCell() => CreateAmountCell("ShopifyTax");
    private Control BuildEtsyTaxCell() => CreateAmountCell("EtsyTax");
    private Control BuildEBayTaxCell() => CreateAmountCell("EBayTax");
    private Control BuildTotalTaxCell() => CreateAmountCell("TotalTax");

    private static Control BuildScheduleCLineRow() => (Control)ScheduleCTemplates.BuildLineRow(null!);
}
