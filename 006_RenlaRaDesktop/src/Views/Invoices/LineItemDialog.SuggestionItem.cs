/*
 * Builds the row shown for each suggestion: a stretched, transparent button with Description on
 * the left and UnitPrice in an auto-width right column. Clicking runs SelectSuggestionCommand from
 * the nearest ItemsControl's DataContext, with the item as parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class LineItemDialog : UserControl
{
    /// <summary>
    /// Both factory arguments are ignored; each row gets its values from bindings on its inherited
    /// DataContext.
    /// </summary>
    public static IDataTemplate SuggestionItemTemplate { get; } =
        new FuncDataTemplate<object>((_, _) => BuildSuggestionItem());

    private static Control BuildSuggestionItem()
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Background = Brushes.Transparent,
            Padding = new Thickness(12, 10, 12, 10),
        };
        // The button's own DataContext is the item, so the command is read from the enclosing
        // ItemsControl; without one it is null.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectSuggestionCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
            FallbackValue = null,
        });
        // An empty path binds the whole item.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var description = new TextBlock { FontSize = 14 };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("TextPrimaryBrush"));
        grid.Children.Add(description);

        var price = new TextBlock { FontSize = 12 };
        Grid.SetColumn(price, 1);
        price.Bind(TextBlock.TextProperty, new Binding("UnitPrice"));
        // Only a found FontFamily resource replaces the default font.
        if (Avalonia.Application.Current?.TryFindResource("MonospaceFont", out var font) == true && font is FontFamily family)
            price.FontFamily = family;
        price.Bind(TextBlock.ForegroundProperty, price.GetResourceObservable("AccentPrimaryBrush"));
        grid.Children.Add(price);

        button.Content = grid;
        return button;
    }
}
