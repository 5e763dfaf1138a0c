/*
 * Builds item templates in code for the toolbar's dropdown lists, after the constructor loads the
 * control's markup. Category and payee items render as flat, full-width buttons that display the
 * item itself and route clicks to a handler passed in. Selectable items render as checkboxes that
 * show a colour swatch and a name, and keep their checked state in sync with the item.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Transactions.Components;

public partial class BulkOperationsToolbar : UserControl
{
    /// <summary>
    /// One static converter instance is reused by every swatch the selectable template creates.
    /// </summary>
    private static readonly IValueConverter HexToBrushConverter = new HexStringToBrushConverter();

    public BulkOperationsToolbar()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// The template ignores its item and namescope arguments; the item reaches the new button only
    /// through its data context.
    /// </summary>
    private IDataTemplate CreateCategoryItemTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateItemButton(OnCategoryItemClick));

    private IDataTemplate CreatePayeeItemTemplate() =>
        new FuncDataTemplate<object>((_, _) => CreateItemButton(OnPayeeItemClick));

    private static Button CreateItemButton(EventHandler<RoutedEventArgs> onClick)
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Left,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(10, 6),
            CornerRadius = new CornerRadius(2),
            FontSize = 13,
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // A binding with no path binds Content to the whole data context, so the button displays
        // the item object itself.
        button.Bind(ContentControl.ContentProperty, new Binding());
        // Each call builds a new button and attaches its own subscription to the given handler.
        button.Click += onClick;
        return button;
    }

    private static IDataTemplate CreateSelectableItemTemplate() =>
        new FuncDataTemplate<object>((_, _) =>
        {
            var swatch = new Border
            {
                Width = 10,
                Height = 10,
                CornerRadius = new CornerRadius(2),
                VerticalAlignment = VerticalAlignment.Center
            };
            swatch.Bind(Border.BackgroundProperty, new Binding("Color") { Converter = HexToBrushConverter });
            // A null Color hides the swatch, leaving only the name visible.
            swatch.Bind(Visual.IsVisibleProperty, new Binding("Color") { Converter = ObjectConverters.IsNotNull });

            var label = new TextBlock
            {
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            };
            label.Bind(TextBlock.TextProperty, new Binding("Name"));

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6
            };
            content.Children.Add(swatch);
            content.Children.Add(label);

            var checkBox = new CheckBox
            {
                Margin = new Thickness(8, 2),
                Cursor = new Cursor(StandardCursorType.Hand),
                Content = content
            };
            // Two-way mode writes each toggle back to the item's IsSelected, and later changes to
            // IsSelected update the box.
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            return checkBox;
        });
}
