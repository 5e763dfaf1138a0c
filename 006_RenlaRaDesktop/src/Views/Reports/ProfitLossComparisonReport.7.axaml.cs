/*
 * Builds one horizontal row of five fixed-width, right-aligned amount cells whose text, colour and
 * (for four of them) visibility are bound to properties of the row's data context. Cells appear
 * left to right in the order `AddAmountCell` is called, and each caller then binds the returned
 * text block's foreground.
 */
#pragma warning disable 1591

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class ProfitLossComparisonReport : UserControl
{
    private partial class XamlClosure_207
    {
        public static object Build_10(System.IServiceProvider serviceProvider)
        {
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0d, 0d, 1d, 0d)
            };

            // Passing null for the visibility path leaves the current-amount column always shown,
            // while the other four follow their flags.
            var current = AddAmountCell(row, 120d, null, "CurrentDisplay");
            current.Bind(TextBlock.ForegroundProperty, new Binding("CurrentAmount")
            {
                Converter = (IValueConverter)NegativeAmountBrushConverter.Instance
            });

            // This cell is dimmed to 70% opacity and passes "PY" to the shared brush converter,
            // unlike the other amount cells.
            var priorYear = AddAmountCell(row, 100d, "ShowPriorYear", "PriorYearDisplay");
            priorYear.Opacity = 0.7;
            priorYear.Bind(TextBlock.ForegroundProperty, new Binding("PriorYearAmount")
            {
                Converter = (IValueConverter)NegativeAmountBrushConverter.Instance,
                ConverterParameter = "PY"
            });

            var variance = AddAmountCell(row, 100d, "ShowVariance", "VarianceDisplay");
            variance.Bind(TextBlock.ForegroundProperty, new Binding("Variance")
            {
                Converter = (IValueConverter)NegativeAmountBrushConverter.Instance
            });

            // With every column visible the widths total 120+100+100+80+80 = 480, plus the 1-unit
            // right margin; hidden cells take no space in the panel.
            var variancePercent = AddAmountCell(row, 80d, "ShowVariancePercent", "VariancePercentDisplay");
            variancePercent.Bind(TextBlock.ForegroundProperty, new Binding("VariancePercent")
            {
                Converter = (IValueConverter)NegativeAmountBrushConverter.Instance
            });

            var secondary = AddAmountCell(row, 80d, "ShowPercentOfRevenue", "PercentOfRevenueDisplay");
            // A dynamic resource is used here instead of the negative-amount converter, so this
            // column keeps the theme's secondary text brush whatever its value.
            secondary.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

            return row;
        }

        /// <summary>
        /// Wraps a text block in a fixed-width border with 8 units of padding on each side, so a
        /// 100-wide cell leaves 84 for text.
        /// </summary>
        private static TextBlock AddAmountCell(StackPanel row, double width, string? isVisiblePath, string textPath)
        {
            var cell = new Border
            {
                Width = width,
                Padding = new Thickness(8d, 0d, 8d, 0d)
            };
            if (isVisiblePath != null)
            {
                cell.Bind(Visual.IsVisibleProperty, new Binding(isVisiblePath));
            }
            // Appending here fixes the column order to the call order in `Build_10`.
            row.Children.Add(cell);

            var textBlock = new TextBlock();
            cell.Child = textBlock;
            textBlock.Bind(TextBlock.TextProperty, new Binding(textPath));
            textBlock.FontSize = 11d;
            textBlock.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
            textBlock.TextAlignment = TextAlignment.Right;
            textBlock.HorizontalAlignment = HorizontalAlignment.Right;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            return textBlock;
        }
    }
}
