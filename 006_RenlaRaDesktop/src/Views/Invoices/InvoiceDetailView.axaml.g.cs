using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Invoices
{
    public partial class InvoiceDetailView : UserControl
    {
        /// <summary>
        /// Builds the row that shows a single invoice line item.
        /// </summary>
        private static class LineItemRowTemplate
        {
            public static Control Build()
            {
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(80, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(100, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(120, GridUnitType.Pixel))
                    }
                };
                grid.Bind(Panel.BackgroundProperty, new DynamicResourceExtension("BackgroundElevatedBrush"));

                var descriptionPanel = new StackPanel
                {
                    Margin = new Thickness(16, 12, 16, 12)
                };
                Grid.SetColumn(descriptionPanel, 0);
                grid.Children.Add(descriptionPanel);

                var description = new TextBlock
                {
                    FontSize = 14
                };
                description.Bind(TextBlock.TextProperty, new Binding("Description"));
                description.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
                descriptionPanel.Children.Add(description);

                var notes = new TextBlock
                {
                    FontSize = 12
                };
                notes.Bind(TextBlock.TextProperty, new Binding("Notes"));
                notes.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
                notes.Bind(Visual.IsVisibleProperty, new Binding("Notes")
                {
                    Converter = StringConverters.IsNotNullOrEmpty
                });
                descriptionPanel.Children.Add(notes);

                grid.Children.Add(CreateValueCell(1, "Quantity", null, new Thickness(8, 12, 8, 12)));
                grid.Children.Add(CreateValueCell(2, "UnitPrice", "{0:C}", new Thickness(8, 12, 8, 12)));

                var total = CreateValueCell(3, "Total", "{0:C}", new Thickness(8, 12, 16, 12));
                total.FontWeight = FontWeight.Medium;
                grid.Children.Add(total);

                return grid;
            }

            private static TextBlock CreateValueCell(int column, string path, string? stringFormat, Thickness margin)
            {
                var cell = new TextBlock
                {
                    FontSize = 14,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = margin
                };
                Grid.SetColumn(cell, column);

                var binding = new Binding(path);
                if (stringFormat != null)
                    binding.StringFormat = stringFormat;
                cell.Bind(TextBlock.TextProperty, binding);

                ApplyMonospaceFont(cell);
                cell.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
                return cell;
            }

            private static void ApplyMonospaceFont(TextBlock textBlock)
            {
                if (Avalonia.Application.Current is not { } application
                    || !application.TryFindResource("MonospaceFont", out var value))
                    return;

                if (value is FontFamily family)
                    textBlock.FontFamily = family;
                else if (value is string name)
                    textBlock.FontFamily = FontFamily.Parse(name);
            }
        }
    }
}
