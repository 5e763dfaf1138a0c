/*
 * Builds right-aligned, vertically centred TextBlock cells bound to a given property path: amounts
 * show as currency and are coloured through a converter, percentages show as whole percents in an
 * accent brush.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class SettlementDetailView : UserControl
{
    public SettlementDetailView()
    {
        InitializeComponent();
    }

    internal TextBlock CreateAmountCell(string propertyPath)
    {
        // The lookup happens each time a cell is built; if the resource is missing or isn't an
        // IValueConverter, the cast gives null and the foreground binding has no converter.
        var amountToBrushConverter = this.FindResource("AmountToBrushConverter") as IValueConverter;

        var textBlock = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        // The currency format follows the current culture, e.g. 1234.5 shows as $1,234.50 under
        // en-US.
        textBlock.Bind(TextBlock.TextProperty, new Binding(propertyPath) { StringFormat = "{0:C}" });
        textBlock.Bind(TextBlock.ForegroundProperty, new Binding(propertyPath) { Converter = amountToBrushConverter });
        return textBlock;
    }

    internal TextBlock CreatePercentCell(string propertyPath)
    {
        var textBlock = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        // P0 multiplies by 100 and rounds to no decimals, e.g. 0.256 shows as 26% under en-US.
        textBlock.Bind(TextBlock.TextProperty, new Binding(propertyPath) { StringFormat = "{0:P0}" });
        // A resource observable, unlike a one-time lookup, updates the foreground if the brush
        // resource changes later.
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("AccentPrimaryBrush"));
        return textBlock;
    }
}
