/*
 * Builds in code the summary card at the top of an invoice detail view: a bold amount with an
 * icon, then a row with issue date, status and journal reference. Each text binds by path to the
 * data context the card inherits, and brushes and corner radius follow theme resources through
 * resource observables, so they update when resources change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;

namespace RenlaRa.Desktop.Views.Invoices;

public partial class InvoiceDetailView : UserControl
{
    /// <summary>
    /// Static, so it returns a new card on each call; it sets no data context, so its bindings
    /// resolve only once it sits under an element that supplies one.
    /// </summary>
    private static Border BuildInvoiceSummaryCard()
    {
        var card = new Border
        {
            Padding = new Thickness(16),
            Margin = new Thickness(0, 0, 0, 8)
        };
        card.Bind(Border.BackgroundProperty, card.GetResourceObservable("BackgroundSecondaryBrush"));
        card.Bind(Border.CornerRadiusProperty, card.GetResourceObservable("RadiusSmall"));

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        card.Child = grid;

        var content = new StackPanel();
        grid.Children.Add(content);

        var amountRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        content.Children.Add(amountRow);

        var icon = new SymbolIcon { Symbol = Symbol.Person, FontSize = 16 };
        icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("SemanticSuccessBrush"));
        amountRow.Children.Add(icon);

        var amount = new TextBlock { FontSize = 16, FontWeight = FontWeight.SemiBold };
        // The "C" format uses the current culture's currency, so 1234.5 shows as "$1,234.50" under
        // en-US.
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "{0:C}" });
        // The font is read once, at build time, from application resources. It may be a FontFamily
        // or a family name string; any other type, or a missing resource, leaves the default font.
        if (Avalonia.Application.Current?.TryFindResource("MonospaceFont", out var font) == true)
        {
            if (font is FontFamily family)
                amount.FontFamily = family;
            else if (font is string familyName)
                amount.FontFamily = FontFamily.Parse(familyName);
        }
        amount.Bind(TextBlock.ForegroundProperty, amount.GetResourceObservable("SemanticSuccessBrush"));
        amountRow.Children.Add(amount);

        var detailsRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 16,
            Margin = new Thickness(0, 4, 0, 0)
        };
        content.Children.Add(detailsRow);

        var issueDate = new TextBlock { FontSize = 13 };
        // Shows the date with an abbreviated month name, day, and four-digit year.
        issueDate.Bind(TextBlock.TextProperty, new Binding("IssueDate") { StringFormat = "{0:MMM d, yyyy}" });
        issueDate.Bind(TextBlock.ForegroundProperty, issueDate.GetResourceObservable("TextSecondaryBrush"));
        detailsRow.Children.Add(issueDate);

        var status = new TextBlock { FontSize = 13 };
        status.Bind(TextBlock.TextProperty, new Binding("Status"));
        status.Bind(TextBlock.ForegroundProperty, status.GetResourceObservable("TextTertiaryBrush"));
        detailsRow.Children.Add(status);

        var journalRef = new TextBlock { FontSize = 13 };
        journalRef.Bind(TextBlock.TextProperty, new Binding("JournalTransactionRef"));
        journalRef.Bind(TextBlock.ForegroundProperty, journalRef.GetResourceObservable("TextTertiaryBrush"));
        // Hides the reference when it is null or empty, so the row shows no blank entry.
        journalRef.Bind(IsVisibleProperty, new Binding("JournalTransactionRef")
        {
            Converter = StringConverters.IsNotNullOrEmpty
        });
        detailsRow.Children.Add(journalRef);

        return card;
    }
}
