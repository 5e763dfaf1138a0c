/*
 * Builds one transaction split-line row in code: a three-column grid whose text blocks bind
 * Description, Amount and Category from the row's data context. Their brushes are dynamic
 * resources, so they follow theme changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Banking {
    public partial class BankingCenterView : UserControl {
        private partial class TransactionRowTemplates {

            public static object BuildSplitLineRow(IServiceProvider serviceProvider) {
                // The two star columns share the leftover width equally, and the Auto middle
                // column sizes to the amount, so the amount stays whole while the outer texts
                // trim.
                var grid = new Grid {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
                    Margin = new Thickness(0d, 2d, 0d, 2d)
                };

                var descriptionText = new TextBlock {
                    FontSize = 12d,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                grid.Children.Add(descriptionText);
                Grid.SetColumn(descriptionText, 0);
                // The binding has no source set, so it resolves against the data context the row
                // receives.
                descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
                descriptionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

                var amountText = new TextBlock {
                    FontSize = 12d,
                    Margin = new Thickness(16d, 0d, 16d, 0d),
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                grid.Children.Add(amountText);
                Grid.SetColumn(amountText, 1);
                // N2 gives two decimals with group separators, so 1234.5 shows as 1,234.50 under a
                // culture with comma grouping.
                amountText.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "{0:N2}" });
                amountText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));

                var categoryText = new TextBlock {
                    FontSize = 12d,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Margin = new Thickness(8d, 0d, 0d, 0d)
                };
                grid.Children.Add(categoryText);
                Grid.SetColumn(categoryText, 2);
                categoryText.Bind(TextBlock.TextProperty, new Binding("Category"));
                // The secondary brush sets the category apart from the description and amount.
                categoryText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

                return grid;
            }
        }
    }
}
