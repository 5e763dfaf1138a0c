/*
 * Builds data templates for the amount columns, where each cell is a right-aligned TextBlock
 * showing its bound property as currency. Fixed-colour columns take their foreground from a themed
 * brush resource by key. The net-profit column colours itself from its own value through a
 * converter found in the view's resources. Each getter returns a new template on every read, and
 * each template builds a fresh cell per item.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace RenlaRa.Desktop.Views.Marketplace
{
    public partial class MarketplaceProfitabilityView : UserControl
    {
        // The constructor is in MarketplaceProfitabilityView.axaml.cs.

        public IDataTemplate RevenueCellTemplate => CreateAmountCellTemplate("Revenue", "SemanticSuccessBrush");

        public IDataTemplate CostOfGoodsCellTemplate => CreateAmountCellTemplate("CostOfGoods", "SemanticErrorBrush");

        public IDataTemplate MarketplaceFeesCellTemplate => CreateAmountCellTemplate("MarketplaceFees", "SemanticErrorBrush");

        public IDataTemplate ShippingCostsCellTemplate => CreateAmountCellTemplate("ShippingCosts", "SemanticErrorBrush");

        public IDataTemplate AdvertisingCostsCellTemplate => CreateAmountCellTemplate("AdvertisingCosts", "SemanticErrorBrush");

        public IDataTemplate RefundsCellTemplate => CreateAmountCellTemplate("Refunds", "SemanticErrorBrush");

        public IDataTemplate PendingPayoutsCellTemplate => CreateAmountCellTemplate("PendingPayouts", "SemanticWarningBrush");

        /// <summary>
        /// Not static, because CreateNetProfitCell searches this view's resource tree.
        /// </summary>
        public IDataTemplate NetProfitCellTemplate => new FuncDataTemplate<object>((_, _) => CreateNetProfitCell("NetProfit"));

        private static IDataTemplate CreateAmountCellTemplate(string path, string brushKey)
        {
            return new FuncDataTemplate<object>((_, _) =>
            {
                var cell = CreateAmountCell(path);
                // A dynamic resource, so the cell's colour follows theme changes rather than
                // keeping the brush found at creation.
                cell.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension(brushKey));
                return cell;
            });
        }

        private TextBlock CreateNetProfitCell(string path)
        {
            var cell = CreateAmountCell(path);
            // Looked up for each cell. If the key is absent, the converter stays null and the
            // binding below applies no conversion.
            this.TryFindResource("AmountToBrushConverter", out var converter);
            cell.Bind(TextBlock.ForegroundProperty, new Binding(path) { Converter = converter as IValueConverter });
            return cell;
        }

        private static TextBlock CreateAmountCell(string path)
        {
            var cell = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Avalonia.Thickness(0, 0, 8, 0)
            };
            // "C" formats with the current culture's currency, so 1234.5 shows as $1,234.50 under
            // en-US.
            cell.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = "{0:C}" });
            return cell;
        }
    }
}
