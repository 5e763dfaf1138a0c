/*
 * Builds a small centered label that shows an item's Tooltip text, shows it only when
 * ShowCategoryBadge is true, and colors it by converting UsageType to a brush.
 */
using System;
using Avalonia.Controls.Templates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    private partial class XamlClosure_255
    {
        public static object Build_23(IServiceProvider sp)
        {
            var textBlock = new TextBlock();

            // Binding paths resolve against the DataContext, so each value comes from the item the
            // template is applied to.
            textBlock.Bind(TextBlock.TextProperty, new Binding("Tooltip"));

            textBlock.FontSize = 11;
            textBlock.FontWeight = FontWeight.SemiBold;
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            // The hover tip repeats the label's own text.
            textBlock.Bind(ToolTip.TipProperty, new Binding("Tooltip"));
            // When ShowCategoryBadge is false the label is hidden and takes no layout space.
            textBlock.Bind(Visual.IsVisibleProperty, new Binding("ShowCategoryBadge"));

            textBlock.Bind(TextBlock.ForegroundProperty, new Binding("UsageType")
            {
                Converter = TransactionConverters.CategoryUsageTypeToBrushConverter
            });

            return textBlock;
        }
    }
}
