/*
 * Builds, in code, the row template for suggested bank transactions. Each row is a button whose
 * command comes from the enclosing window's DataContext and whose parameter is the row's own item.
 * Inside it, a two-column grid puts the description and the counterparty and date on the left and
 * the amount on the right.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace RenlaRa.Desktop.Views.Invoices;

/// <summary>
/// Window for recording an invoice payment; lists suggested bank transactions the user can pick.
/// </summary>
public partial class RecordPaymentWindow : Window
{
    // The constructor is the one in RecordPaymentWindow.axaml.cs.

    /// <summary>
    /// Row template for a suggested bank transaction; clicking the row hands it to the dialog's pick command.
    /// </summary>
    public static FuncDataTemplate<object> TransactionSuggestionTemplate { get; } =
        new((_, _) => BuildTransactionSuggestionRow());

    /// <summary>
    /// Builds a new control tree on each call, which happens once per row; the item's values reach
    /// it only through bindings.
    /// </summary>
    private static Control BuildTransactionSuggestionRow()
    {
        var button = new Button
        {
            Margin = new Thickness(0, 2, 0, 2),
            Padding = new Thickness(10),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            CornerRadius = new CornerRadius(6),
        };
        // The command sits on the window's DataContext, not on the transaction, so the binding
        // climbs to the nearest Window ancestor.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectTransactionCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
        });
        // An empty Binding passes the row's DataContext, the transaction itself, as the command
        // parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Bind(Button.BackgroundProperty, new DynamicResourceExtension("BackgroundTertiaryBrush"));

        // The star column takes the width the Auto amount column leaves, so long descriptions are
        // trimmed instead of pushing the amount out.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        button.Content = grid;

        var textStack = new StackPanel { Spacing = 2 };
        Grid.SetColumn(textStack, 0);
        grid.Children.Add(textStack);

        var description = new TextBlock { FontSize = 13, TextTrimming = TextTrimming.CharacterEllipsis };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        description.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"));
        textStack.Children.Add(description);

        var details = new TextBlock { FontSize = 11 };
        details.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        var counterparty = new Run();
        counterparty.Bind(Run.TextProperty, new Binding("Counterparty"));
        var date = new Run();
        date.Bind(Run.TextProperty, new Binding("Date") { StringFormat = "{0:MM/dd/yyyy}" });
        details.Inlines!.Add(counterparty);
        // The space, the " · " run and the space give two spaces on each side of the dot.
        details.Inlines.Add(" ");
        details.Inlines.Add(new Run(" · "));
        details.Inlines.Add(" ");
        details.Inlines.Add(date);
        textStack.Children.Add(details);

        var amount = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(amount, 1);
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "{0:C}" });
        // Looked up once per row, not dynamically; if the resource is missing or not a FontFamily,
        // the default font stays.
        if (Avalonia.Application.Current?.TryFindResource("MonospaceFont", out var font) == true && font is FontFamily family)
        {
            amount.FontFamily = family;
        }
        amount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
        grid.Children.Add(amount);

        return button;
    }
}
