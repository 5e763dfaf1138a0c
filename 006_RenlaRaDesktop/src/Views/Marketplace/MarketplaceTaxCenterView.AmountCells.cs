/*
 * Builds read-only currency cells for the tax center view's amount columns. Each factory binds a
 * TextBlock's text to the given property path with currency formatting and then applies the shared
 * layout. The colored variants set the foreground either from a named theme brush or from a
 * converter resource that reads the same amount.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace RenlaRa.Desktop.Views.Marketplace
{
    public partial class MarketplaceTaxCenterView : UserControl
    {
        private TextBlock CreateAmountCell(string amountPath)
        {
            var textBlock = new TextBlock();
            // The "C" format follows the current culture; for example, 1234.5 shows as "$1,234.50"
            // under en-US.
            textBlock.Bind(TextBlock.TextProperty, new Binding(amountPath) { StringFormat = "{0:C}" });
            ApplyAmountCellLayout(textBlock);
            return textBlock;
        }

        private TextBlock CreateAmountCell(string amountPath, string foregroundBrushKey)
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding(amountPath) { StringFormat = "{0:C}" });
            // Binding to the resource observable lets the brush change when the resource changes,
            // for example on a theme switch.
            textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable(foregroundBrushKey));
            ApplyAmountCellLayout(textBlock);
            return textBlock;
        }

        private TextBlock CreateSuccessAmountCell(string amountPath)
        {
            return CreateAmountCell(amountPath, "SemanticSuccessBrush");
        }

        private TextBlock CreateErrorAmountCell(string amountPath)
        {
            return CreateAmountCell(amountPath, "SemanticErrorBrush");
        }

        private TextBlock CreateSignedAmountCell(string amountPath)
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding(amountPath) { StringFormat = "{0:C}" });
            // The converter is looked up once, when the cell is created.
            var amountToBrushConverter = this.FindResource("AmountToBrushConverter") as IValueConverter;
            textBlock.Bind(TextBlock.ForegroundProperty, new Binding(amountPath) { Converter = amountToBrushConverter });
            ApplyAmountCellLayout(textBlock);
            return textBlock;
        }

        private static void ApplyAmountCellLayout(TextBlock textBlock)
        {
            textBlock.HorizontalAlignment = HorizontalAlignment.Right;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            // Leaves 8 units between the right-aligned figure and the cell's right edge.
            textBlock.Margin = new Thickness(0, 0, 8, 0);
        }
    }
}
