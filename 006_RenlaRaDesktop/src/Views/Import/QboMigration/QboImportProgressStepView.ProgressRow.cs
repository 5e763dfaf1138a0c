/*
 * Builds, in code, the visual tree for one row of import progress, and the static template calls
 * it each time it builds a row. The template ignores the item it is given and returns new controls
 * whose bindings resolve against the row's DataContext: the completion flag, the account name, the
 * imported and total counts, and the percent. Three grid columns hold the status icon and name,
 * the counts, and the right-aligned percent. Brushes and the monospace font come from resource
 * lookups, so they follow the resources in scope where the row is placed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentSymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;
using IconSymbol = FluentIcons.Common.Symbol;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

/// <summary>
/// Code-behind for <see cref="RenlaRa.Desktop.Views.Import.QboMigration.QboImportProgressStepView"/>.
/// </summary>
public partial class QboImportProgressStepView : UserControl
{
    /// <summary>
    /// Symbol for the completed-state icon, created once and shared by every row.
    /// </summary>
    private static readonly IconSymbol CompletedSymbol = (IconSymbol)82;

    /// <summary>
    /// Template for one row of import progress: status, name, processed/total counts and percentage.
    /// </summary>
    internal static FuncDataTemplate<object> ProgressRowTemplate { get; } = new((_, _) => BuildProgressRow());

    // Constructor: the constructor built is the one in QboImportProgressStepView.axaml.cs

    private static Control BuildProgressRow()
    {
        // Column 0 is star-sized and takes the remaining width, so long names grow there while the
        // counts and percent columns stay sized to their content.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            Margin = new Thickness(0, 6, 0, 6)
        };

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        Grid.SetColumn(header, 0);

        var doneIcon = new FluentSymbolIcon
        {
            Symbol = CompletedSymbol,
            FontSize = 16
        };
        doneIcon.Bind(FAIconElement.ForegroundProperty, doneIcon.GetResourceObservable("SemanticSuccessBrush"));
        doneIcon.Bind(Visual.IsVisibleProperty, new Binding("IsComplete"));
        header.Children.Add(doneIcon);

        var spinner = new FAProgressRing
        {
            IsIndeterminate = true,
            Width = 16,
            Height = 16
        };
        // The "!" negates IsComplete, so the spinner shows while the completed icon is hidden, and
        // the reverse once the flag turns true.
        spinner.Bind(Visual.IsVisibleProperty, new Binding("!IsComplete"));
        header.Children.Add(spinner);

        var name = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center
        };
        name.Bind(TextBlock.TextProperty, new Binding("AccountName"));
        name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("TextPrimaryBrush"));
        header.Children.Add(name);

        row.Children.Add(header);

        var counts = new TextBlock
        {
            FontSize = 12,
            Margin = new Thickness(12, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(counts, 1);
        counts.Bind(TextBlock.FontFamilyProperty, counts.GetResourceObservable("JetBrainsMonoFont"));
        counts.Bind(TextBlock.ForegroundProperty, counts.GetResourceObservable("TextSecondaryBrush"));

        var processed = new Run();
        // N0 formats with group separators and no decimals, so 12345 shows as "12,345" under an
        // en-US culture.
        processed.Bind(Run.TextProperty, new Binding("TransactionsImported") { StringFormat = "N0" });
        counts.Inlines!.Add(processed);
        // The spaces are separate inlines, so the text reads like "1,200 / 5,000".
        counts.Inlines.Add(" ");
        counts.Inlines.Add(new Run { Text = "/" });
        counts.Inlines.Add(" ");

        var total = new Run();
        total.Bind(Run.TextProperty, new Binding("TotalTransactions") { StringFormat = "N0" });
        counts.Inlines.Add(total);

        row.Children.Add(counts);

        var percent = new TextBlock
        {
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            MinWidth = 40,
            TextAlignment = TextAlignment.Right
        };
        Grid.SetColumn(percent, 2);
        percent.Bind(TextBlock.FontFamilyProperty, percent.GetResourceObservable("JetBrainsMonoFont"));
        percent.Bind(TextBlock.ForegroundProperty, percent.GetResourceObservable("AccentPrimaryBrush"));

        var percentValue = new Run();
        // No StringFormat is set here, so ProgressPercent appears with its default string
        // conversion before the "%" run.
        percentValue.Bind(Run.TextProperty, new Binding("ProgressPercent"));
        percent.Inlines!.Add(percentValue);
        percent.Inlines.Add(" ");
        percent.Inlines.Add(new Run { Text = "%" });

        row.Children.Add(percent);

        return row;
    }
}
