/*
 * Builds in code the templates that show line items: a full-width row button with description and
 * amount, a wrap panel for chips, and a compact chip button showing only the description. Clicking
 * either item button runs RemoveItemCommand from the nearest ItemsControl's data context, with the
 * clicked item as its parameter. The templates are static and shared, but each use builds new
 * controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenlaRa.Desktop.Views.Invoices
{
    public partial class LineItemDialog : UserControl
    {
        /// <summary>
        /// The item argument is ignored; values come from bindings on the DataContext the button
        /// inherits.
        /// </summary>
        private static readonly IDataTemplate LineItemTemplate = new FuncDataTemplate<object>((_, _) =>
        {
            var button = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                Padding = new Thickness(12, 10, 12, 10)
            };
            // The button's own DataContext is the item, so the command is found on the enclosing
            // ItemsControl; if none resolves, the null fallback leaves the button without a
            // command.
            button.Bind(Button.CommandProperty, new Binding("DataContext.RemoveItemCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
                FallbackValue = null
            });
            // An empty path binds the item itself as the one to remove.
            button.Bind(Button.CommandParameterProperty, new Binding());

            // The star column fills the remaining width, pushing the amount to the right at its
            // natural size.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            button.Content = grid;

            var description = new TextBlock { FontSize = 14 };
            description.Bind(TextBlock.TextProperty, new Binding("Description"));
            description.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
            grid.Children.Add(description);

            var amount = new TextBlock { FontSize = 12 };
            Grid.SetColumn(amount, 1);
            amount.Bind(TextBlock.TextProperty, new Binding("Amount"));
            var app = Avalonia.Application.Current;
            // The font is looked up when each row is built; a missing or non-FontFamily resource
            // keeps the default font.
            if (app != null && app.TryFindResource("MonospaceFont", out var font) && font is FontFamily family)
                amount.FontFamily = family;
            amount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentPrimaryBrush"));
            grid.Children.Add(amount);

            return button;
        });

        /// <summary>
        /// Chips flow onto new lines when a row is full.
        /// </summary>
        private static readonly ITemplate<Panel?> ChipsPanelTemplate =
            new FuncTemplate<Panel?>(() => new WrapPanel { Orientation = Orientation.Horizontal });

        private static readonly IDataTemplate ChipTemplate = new FuncDataTemplate<object>((_, _) =>
        {
            var button = new Button
            {
                Margin = new Thickness(0, 0, 8, 8),
                Padding = new Thickness(12, 8, 12, 8),
                CornerRadius = new CornerRadius(6)
            };
            button.Bind(Button.CommandProperty, new Binding("DataContext.RemoveItemCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
                FallbackValue = null
            });
            button.Bind(Button.CommandParameterProperty, new Binding());

            var label = new TextBlock { FontSize = 13 };
            button.Content = label;
            label.Bind(TextBlock.TextProperty, new Binding("Description"));

            return button;
        });
    }
}
