/*
 * Builds two Avalonia control trees in code, both bound by property name to whatever data context
 * the returned panel receives. Build_4 makes a small panel showing an orders label and then one of
 * two lines, either the payment reference or a placeholder, depending on whether PaymentReference
 * is empty. Build_5 makes a card: a tinted header row with the Amazon total, the selected order
 * count and a currency-formatted total, then an ItemsControl whose items come from
 * BusinessRowGroups and are built by Build_6. Brushes come from dynamic resources, so they follow
 * resource changes after the tree is built.
 */
namespace RenlaRa.Desktop.Views.Amazon {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Documents;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    
    
    public partial class AmazonSyncView : global::Avalonia.Controls.UserControl {
        
        private partial class XamlClosure_32 {
            
            /// <summary>
            /// Returns a StackPanel of three TextBlocks; the service provider argument is not used
            /// here.
            /// </summary>
            public static object Build_4(global::System.IServiceProvider a) {
                var panel = new StackPanel();

                var ordersLabel = new TextBlock();
                panel.Children.Add(ordersLabel);
                ordersLabel.Bind(TextBlock.TextProperty, new Binding("OrdersLabel"));
                // Template priority lets a local value set later on this TextBlock override the
                // weight.
                ordersLabel.SetValue(TextBlock.FontWeightProperty, FontWeight.SemiBold, BindingPriority.Template);

                var paymentReference = new TextBlock();
                panel.Children.Add(paymentReference);
                paymentReference.Bind(TextBlock.TextProperty, new Binding("PaymentReference") { StringFormat = "Payment Ref: {0}" });
                // This converter and IsNullOrEmpty on the placeholder below are complementary, so
                // exactly one line shows: PaymentReference "X1" gives "Payment Ref: X1", while
                // null or "" shows the placeholder.
                paymentReference.Bind(Visual.IsVisibleProperty, new Binding("PaymentReference") { Converter = StringConverters.IsNotNullOrEmpty });
                // A dynamic resource is looked up in the tree's resources and follows later
                // changes, unlike a fixed brush.
                paymentReference.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
                paymentReference.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Consolas"), BindingPriority.Template);
                paymentReference.SetValue(TextBlock.FontSizeProperty, 11d, BindingPriority.Template);

                var missingReference = new TextBlock();
                panel.Children.Add(missingReference);
                missingReference.SetValue(TextBlock.TextProperty, "(No Payment Reference ID)", BindingPriority.Template);
                missingReference.Bind(Visual.IsVisibleProperty, new Binding("PaymentReference") { Converter = StringConverters.IsNullOrEmpty });
                missingReference.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
                missingReference.SetValue(TextBlock.FontStyleProperty, FontStyle.Italic, BindingPriority.Template);
                missingReference.SetValue(TextBlock.FontSizeProperty, 11d, BindingPriority.Template);

                return panel;
            }
            
            /// <summary>
            /// The bottom margin of 12 separates consecutive cards, and Spacing 0 keeps the header
            /// flush against the rows.
            /// </summary>
            public static object Build_5(global::System.IServiceProvider a) {
                var panel = new StackPanel();
                panel.Spacing = 0d;
                panel.Margin = new Thickness(0d, 0d, 0d, 12d);

                var header = new Border();
                panel.Children.Add(header);
                header.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundTertiaryBrush"));
                header.Padding = new Thickness(12d, 8d, 12d, 8d);
                // Only the top corners are rounded, so the header joins the row list beneath it.
                header.CornerRadius = new CornerRadius(4d, 4d, 0d, 0d);

                var headerGrid = new Grid();
                header.Child = headerGrid;
                // The star column takes the leftover width, pushing the count and price to the
                // right edge; amazonTotal stays in column 0 by default.
                headerGrid.ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto");

                var amazonTotal = new TextBlock();
                headerGrid.Children.Add(amazonTotal);
                amazonTotal.Bind(TextBlock.TextProperty, new Binding("TotalAmzPriceString"));
                amazonTotal.FontWeight = FontWeight.SemiBold;
                amazonTotal.FontSize = 13d;

                var orderCount = new TextBlock();
                headerGrid.Children.Add(orderCount);
                Grid.SetColumn(orderCount, 1);
                orderCount.FontSize = 12d;
                orderCount.Margin = new Thickness(0d, 0d, 16d, 0d);
                orderCount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
                // The bound count and the literal text are Runs in one TextBlock, so they share
                // its font size, margin and brush.
                var countRun = new Run();
                countRun.Bind(Run.TextProperty, new Binding("SelectedReportCount"));
                orderCount.Inlines.Add(countRun);
                orderCount.Inlines.Add(" ");
                orderCount.Inlines.Add(new Run { Text = " orders" });

                var totalPrice = new TextBlock();
                headerGrid.Children.Add(totalPrice);
                Grid.SetColumn(totalPrice, 2);
                totalPrice.FontWeight = FontWeight.SemiBold;
                totalPrice.FontSize = 13d;
                // N2 uses the current culture, so 1234.5 becomes "$1,234.50" under an en-US
                // culture.
                totalPrice.Bind(TextBlock.TextProperty, new Binding("TotalPrice") { StringFormat = "${0:N2}" });

                var rowGroups = new ItemsControl();
                panel.Children.Add(rowGroups);
                rowGroups.Bind(ItemsControl.ItemsSourceProperty, new Binding("BusinessRowGroups"));
                // Each row is built by Build_6 with the same provider; item and scope are ignored,
                // so the row binds through the data context that the ItemsControl gives each
                // item's container.
                rowGroups.ItemTemplate = new FuncDataTemplate<object>((item, scope) => (Control)Build_6(a));

                return panel;
            }
        }
    }
}
