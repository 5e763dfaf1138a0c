/*
 * Builds in code the two item templates used by the categorization assistant dialog: one clickable
 * row per candidate rule and one wrapped error line per message. Each template is a static
 * FuncDataTemplate whose factory makes a fresh control tree, and the bindings in that tree resolve
 * against the item it is given. A click on a candidate row runs the window view model's selection
 * command with that row as its parameter.
 */
namespace RenlaRa.Desktop.Views.Banking;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using RenlaRa.Desktop.ViewModels.Banking;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using Symbol = FluentIcons.Common.Symbol;

public partial class CategorizationAssistantDialog : Window
{
    /// <summary>
    /// Shared across all dialog instances. The factory ignores its arguments and builds a new row
    /// per item, so the data comes only through the bindings below.
    /// </summary>
    private static readonly IDataTemplate CandidateRowTemplate =
        new FuncDataTemplate<CategorizationAssistantViewModel.CandidateRow>((_, _) => BuildCandidateRow());

    /// <summary>
    /// Items are plain strings, and each one gets its own TextBlock.
    /// </summary>
    private static readonly IDataTemplate ErrorLineTemplate =
        new FuncDataTemplate<string>((_, _) => BuildErrorLine());

    /// <summary>One selectable candidate: pattern → account, with match rate and usage count.</summary>
    private static Control BuildCandidateRow()
    {
        var button = new Button
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 10),
            Margin = new Thickness(0, 4),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        // The row's DataContext is the CandidateRow, so the command is found by walking up to the
        // enclosing Window and reading SelectCandidateCommand from its DataContext.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectCandidateCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // A binding with an empty path passes the whole CandidateRow as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        // Dynamic resource bindings make the brushes follow resource changes instead of resolving
        // them once.
        button.Bind(Button.BackgroundProperty, new DynamicResourceExtension("AccentSecondaryMutedBrush"));
        button.Bind(Button.BorderBrushProperty, new DynamicResourceExtension("AccentSecondaryBrush"));

        var body = new StackPanel { Spacing = 4 };

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };

        var icon = new SymbolIcon { Symbol = Symbol.BrainCircuit, FontSize = 14 };
        icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("AccentSecondaryBrush"));
        header.Children.Add(icon);

        var pattern = new SelectableTextBlock { FontWeight = FontWeight.Medium };
        pattern.Bind(TextBlock.TextProperty, new Binding("Pattern"));
        pattern.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("AccentSecondaryBrush"));
        header.Children.Add(pattern);

        var arrow = new TextBlock { Text = "→" };
        arrow.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextTertiaryBrush"));
        header.Children.Add(arrow);

        var account = new SelectableTextBlock { FontWeight = FontWeight.SemiBold };
        account.Bind(TextBlock.TextProperty, new Binding("AccountName"));
        account.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticSuccessBrush"));
        header.Children.Add(account);

        body.Children.Add(header);

        // The left margin of 22 equals the icon size 14 plus the header spacing 8, so the stats
        // line up under the pattern text.
        var stats = new TextBlock { FontSize = 12, Margin = new Thickness(22, 0, 0, 0) };
        stats.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));

        var confidence = new Run();
        // P0 shows the fraction as a whole percentage, so 0.87 renders as 87 percent in the
        // current culture's format.
        confidence.Bind(Run.TextProperty, new Binding("Confidence") { StringFormat = "{0:P0}" });

        var timesUsed = new Run();
        timesUsed.Bind(Run.TextProperty, new Binding("TimesUsed"));

        // The inlines together read, for example, "87% match, 12 times used".
        var inlines = stats.Inlines!;
        inlines.Add(confidence);
        inlines.Add(" ");
        inlines.Add(new Run { Text = "match," });
        inlines.Add(" ");
        inlines.Add(timesUsed);
        inlines.Add(" ");
        inlines.Add(new Run { Text = "times used" });

        body.Children.Add(stats);

        button.Content = body;
        return button;
    }

    /// <summary>A wrapped error message line.</summary>
    private static Control BuildErrorLine()
    {
        var text = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 2, 0, 0),
        };
        // A binding with an empty path shows the error string itself.
        text.Bind(TextBlock.TextProperty, new Binding());
        text.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SemanticErrorBrush"));
        return text;
    }
}
