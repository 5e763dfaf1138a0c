/*
 * Builds, in code, the control tree for one invoice summary row: a four-column grid with a bottom
 * border. The first column stacks the invoice number over an optional validation message, and the
 * other three hold the subtotal, tax and total. All text comes from bindings to the row's data
 * context by property name. All colours come from resource lookups, so they follow resource
 * changes without rebuilding the row.
 */
namespace RenlaRa.Desktop.Views.Invoices;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

public partial class InvoiceEditorView : UserControl
{
    private partial class SummaryRowTemplate
    {
        /// <summary>
        /// Each call creates a fresh tree, so rows never share controls. The service provider
        /// argument is not used.
        /// </summary>
        public static object? Build(System.IServiceProvider serviceProvider)
        {
            var border = new Border();
            // The resource observable resolves the key from the border's place in the tree, so the
            // brush updates once the border is attached or the resource changes.
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("BorderDefaultBrush"));
            // Only the bottom edge is drawn, so stacked rows show one divider between them.
            border.BorderThickness = new Thickness(0, 0, 0, 1);

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("2*,80,100,100")
            };
            grid.Bind(Panel.BackgroundProperty, grid.GetResourceObservable("BackgroundPrimaryBrush"));
            border.Child = grid;

            var headerPanel = new StackPanel
            {
                Margin = new Thickness(12, 10, 12, 10)
            };
            Grid.SetColumn(headerPanel, 0);
            grid.Children.Add(headerPanel);

            var invoiceNumberText = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold
            };
            invoiceNumberText.Bind(TextBlock.TextProperty, new Binding("InvoiceNumber"));
            invoiceNumberText.Bind(TextBlock.ForegroundProperty, invoiceNumberText.GetResourceObservable("TextPrimaryBrush"));
            headerPanel.Children.Add(invoiceNumberText);

            var validationText = new TextBlock
            {
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap
            };
            validationText.Bind(TextBlock.TextProperty, new Binding("ValidationError"));
            validationText.Bind(TextBlock.ForegroundProperty, validationText.GetResourceObservable("TextSecondaryBrush"));
            // The same ValidationError path also drives visibility, so a null or empty message
            // hides the block and it takes no space in the stack panel.
            validationText.Bind(Visual.IsVisibleProperty, new Binding("ValidationError")
            {
                Converter = StringConverters.IsNotNullOrEmpty
            });
            headerPanel.Children.Add(validationText);

            var subtotalText = new TextBlock
            {
                FontSize = 12,
                Padding = new Thickness(12, 10, 12, 10),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The subtotal is centred in its 80-wide column, while the tax and total cells are
            // right-aligned.
            Grid.SetColumn(subtotalText, 1);
            subtotalText.Bind(TextBlock.TextProperty, new Binding("FormattedSubtotal"));
            subtotalText.Bind(TextBlock.ForegroundProperty, subtotalText.GetResourceObservable("TextPrimaryBrush"));
            grid.Children.Add(subtotalText);

            var vatText = new TextBlock
            {
                FontSize = 12,
                Padding = new Thickness(12, 10, 12, 10),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(vatText, 2);
            vatText.Bind(TextBlock.TextProperty, new Binding("FormattedTaxAmount"));
            vatText.Bind(TextBlock.ForegroundProperty, vatText.GetResourceObservable("TextPrimaryBrush"));
            grid.Children.Add(vatText);

            var grandTotalText = new TextBlock
            {
                FontSize = 12,
                FontWeight = FontWeight.Medium,
                Padding = new Thickness(12, 10, 12, 10),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(grandTotalText, 3);
            grandTotalText.Bind(TextBlock.TextProperty, new Binding("FormattedTotal"));
            grandTotalText.Bind(TextBlock.ForegroundProperty, grandTotalText.GetResourceObservable("TextPrimaryBrush"));
            grid.Children.Add(grandTotalText);

            // The border is returned rather than the grid, so the divider stays part of the row.
            return border;
        }
    }
}
