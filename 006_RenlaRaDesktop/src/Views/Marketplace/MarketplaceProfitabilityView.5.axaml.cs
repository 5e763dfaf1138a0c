/*
 * Builds the right-aligned numeric cells used as column templates for profitability rows, each
 * template factory producing a fresh TextBlock bound to one property of the row's data context.
 * Currency and percent columns get a binding StringFormat, cost and return columns take a fixed
 * brush from resources, and profit columns colour themselves from their own amount. The
 * two-argument CreateCell is the base that the other helpers add a Foreground binding onto.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class MarketplaceProfitabilityView : UserControl
{
    public MarketplaceProfitabilityView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Both template arguments are ignored, so the binding path resolves against whatever data
    /// context the cell inherits.
    /// </summary>
    private IDataTemplate CreateFeesTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateCell("TotalFees", "{0:C}", "SemanticErrorBrush"));

    private IDataTemplate CreateGrossProfitTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateAmountCell("GrossProfit"));

    private IDataTemplate CreateNetProfitTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateAmountCell("NetProfit"));

    /// <summary>
    /// A null format shows the count as plain text.
    /// </summary>
    private IDataTemplate CreateOrderCountTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateCell("OrderCount", null));

    private IDataTemplate CreateReturnCountTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateCell("ReturnCount", null, "SemanticWarningBrush"));

    /// <summary>
    /// The format only appends a sign, so a stored 12.345 shows as "12.3%" with no scaling.
    /// </summary>
    private IDataTemplate CreateMarginTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateCell("MarginPercent", "{0:F1}%"));

    private IDataTemplate CreateShippingCostTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateCell("ShippingCost", "{0:C}", "SemanticErrorBrush"));

    private IDataTemplate CreateAdvertisingCostTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateCell("AdvertisingCost", "{0:C}", "SemanticErrorBrush"));

    private static TextBlock CreateCell(string path, string? stringFormat)
    {
        var textBlock = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        textBlock.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = stringFormat });
        return textBlock;
    }

    private static TextBlock CreateCell(string path, string? stringFormat, string brushKey)
    {
        var textBlock = CreateCell(path, stringFormat);
        // A dynamic resource keeps the colour tracking later changes to the brush resource.
        textBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(brushKey));
        return textBlock;
    }

    /// <summary>
    /// Instance method because FindResource searches from this control's resource scope.
    /// </summary>
    private TextBlock CreateAmountCell(string path)
    {
        var textBlock = CreateCell(path, "{0:C}");
        // Text and foreground both bind to the same path, so the converter turns the amount into
        // its brush.
        textBlock.Bind(TextBlock.ForegroundProperty, new Binding(path)
        {
            Converter = this.FindResource("AmountToBrushConverter") as IValueConverter
        });
        return textBlock;
    }
}
