/*
 * Builds the reconciliation assistant panel's visual tree in code and wires every changing value
 * to the DataContext through path bindings and to theme resources through BindResource. The root
 * grid has two rows. Row 0 holds two headers whose visibility bindings are opposite forms of
 * IsAIPanelExpanded, and both run ToggleAIPanelCommand. Row 1 holds a scrolling column that is
 * shown only when the panel is expanded: summary card, next-steps card, separator, no-issues card,
 * suggestion list and learning-feedback panel. The feedback controls are kept in fields and
 * registered by name in a NameScope. That scope is attached to the panel and completed only after
 * CreateContent has built them, so any named control must be registered during that build.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Reconciliation;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

/// <summary>
/// AI Assistant panel for reconciliation with a matching summary, next steps and match suggestions.
/// </summary>
public partial class AIAssistantPanel : UserControl
{
    /// <summary>
    /// Assigned by CreateLearningFeedbackPanel while InitializeComponent runs. The null!
    /// initializers only satisfy nullable analysis, so these fields hold null until that call has
    /// happened.
    /// </summary>
    internal Border LearningFeedbackPanel = null!;
    internal TextBlock LearningFeedbackText = null!;
    internal Button DismissFeedbackButton = null!;

    // Constructor: the constructor built is the one in AIAssistantPanel.axaml.cs

    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;

        var root = new Border
        {
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        BindResource(root, Border.BackgroundProperty, "AIAccentMutedBrush");
        BindResource(root, Border.BorderBrushProperty, "AIAccentBrush");
        BindResource(root, Border.CornerRadiusProperty, "RadiusLarge");

        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        layout.Children.Add(CreateExpandedHeader());
        layout.Children.Add(CreateCollapsedHeader());
        layout.Children.Add(CreateContent(nameScope));

        root.Child = layout;
        Content = root;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Builds the header shown while the panel is expanded. It is a plain Border, so only the
    /// chevron button toggles the panel.
    /// </summary>
    private static Border CreateExpandedHeader()
    {
        var header = new Border
        {
            Padding = new Thickness(16, 12),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        Grid.SetRow(header, 0);
        BindResource(header, Border.BorderBrushProperty, "AIAccentBrush");
        // Shares row 0 with the collapsed header, whose visibility binding is the negation of this
        // one, so the two headers take turns occupying the row.
        header.Bind(Visual.IsVisibleProperty, new Binding("IsAIPanelExpanded"));

        // The star middle column stays empty and takes the leftover width, pushing the collapse
        // button in column 2 to the right edge.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

        var title = CreateTitle();
        Grid.SetColumn(title, 0);
        grid.Children.Add(title);

        var collapseButton = new Button
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(4),
            Content = CreateIcon(Symbol.ChevronUp, 16, "TextSecondaryBrush"),
        };
        Grid.SetColumn(collapseButton, 2);
        // Resolved against the inherited DataContext, the same command the collapsed header uses,
        // so the panel flips between its two states.
        collapseButton.Bind(Button.CommandProperty, new Binding("ToggleAIPanelCommand"));
        grid.Children.Add(collapseButton);

        header.Child = grid;
        return header;
    }

    /// <summary>
    /// Builds the header shown while collapsed. The whole header is a Button, so a click anywhere
    /// on it expands the panel.
    /// </summary>
    private static Button CreateCollapsedHeader()
    {
        var header = new Button
        {
            Padding = new Thickness(16, 12),
            Background = Brushes.Transparent,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            CornerRadius = new CornerRadius(0),
        };
        Grid.SetRow(header, 0);
        // The negation operator turns IsAIPanelExpanded into its opposite, so this header shows
        // only while the expanded header and content are hidden.
        header.Bind(Visual.IsVisibleProperty, new Binding("!IsAIPanelExpanded"));
        header.Bind(Button.CommandProperty, new Binding("ToggleAIPanelCommand"));

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

        var title = CreateTitle();
        Grid.SetColumn(title, 0);

        // The badge text shows the number of suggestions. For example, 3 suggestions render as "3"
        // on the accent-colored pill.
        var badgeText = new TextBlock { FontSize = 11, FontWeight = FontWeight.Medium };
        badgeText.Bind(TextBlock.TextProperty, new Binding("AISuggestions.Count"));
        BindResource(badgeText, TextBlock.ForegroundProperty, "TextInverseBrush");

        var badge = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(8, 2),
            Child = badgeText,
        };
        BindResource(badge, Border.BackgroundProperty, "AIAccentBrush");
        // Visibility follows the suggestion count itself, so the badge disappears when the list is
        // empty.
        badge.Bind(Visual.IsVisibleProperty, new Binding("AISuggestions.Count"));
        // Added into the title's horizontal StackPanel, so the badge sits right after the title
        // text instead of taking its own grid column.
        title.Children.Add(badge);
        grid.Children.Add(title);

        // A bare icon rather than a button, because the surrounding header button already handles
        // the click.
        var expandIcon = CreateIcon(Symbol.ChevronDown, 16, "TextSecondaryBrush");
        Grid.SetColumn(expandIcon, 2);
        grid.Children.Add(expandIcon);

        header.Content = grid;
        return header;
    }

    /// <summary>
    /// Returns a fresh StackPanel on each call. Both headers call it, and a control can have only
    /// one visual parent, so the two headers cannot share one instance.
    /// </summary>
    private static StackPanel CreateTitle()
    {
        var title = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        title.Children.Add(CreateIcon(Symbol.Sparkle, 18, "AIAccentBrush"));

        var text = new TextBlock
        {
            Text = "AI RECONCILIATION ASSISTANT",
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            LetterSpacing = 0.5,
        };
        BindResource(text, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        title.Children.Add(text);

        return title;
    }

    /// <summary>
    /// An instance method because the feedback panel it builds assigns the panel's fields and
    /// registers them in the scope passed in.
    /// </summary>
    private ScrollViewer CreateContent(NameScope nameScope)
    {
        // Disabling horizontal scrolling constrains children to the panel width, which lets the
        // wrapping text blocks inside actually wrap.
        var scrollViewer = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        Grid.SetRow(scrollViewer, 1);
        scrollViewer.Bind(Visual.IsVisibleProperty, new Binding("IsAIPanelExpanded"));

        var content = new StackPanel { Spacing = 16, Margin = new Thickness(16) };
        content.Children.Add(CreateSummaryCard());
        content.Children.Add(CreateNextStepsCard());

        var separator = new Border { Height = 1, Opacity = 0.3 };
        BindResource(separator, Border.BackgroundProperty, "AIAccentBrush");
        content.Children.Add(separator);

        content.Children.Add(CreateNoIssuesCard());

        var suggestions = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ReconciliationSuggestion>((suggestion, _) => BuildSuggestionItem(suggestion)),
        };
        suggestions.Bind(ItemsControl.ItemsSourceProperty, new Binding("AISuggestions"));
        // Hidden when the count is zero. The no-issues card above binds the negated count, so the
        // list and that card replace each other.
        suggestions.Bind(Visual.IsVisibleProperty, new Binding("AISuggestions.Count"));
        content.Children.Add(suggestions);

        content.Children.Add(CreateLearningFeedbackPanel(nameScope));

        scrollViewer.Content = content;
        return scrollViewer;
    }

    /// <summary>
    /// Top card showing cleared and total counts side by side, followed by one-line details.
    /// </summary>
    private static Border CreateSummaryCard()
    {
        var card = CreateCard();

        var body = new StackPanel { Spacing = 12 };
        body.Children.Add(CreateSectionHeader("MATCHING SUMMARY"));

        var stats = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Margin = new Thickness(0, 4, 0, 0),
        };
        // Column 0 shows ClearedTransactionCount in the success color, and column 1 shows
        // TotalTransactionCount. The two star columns split the width evenly.
        stats.Children.Add(CreateStat(0, "ClearedTransactionCount", "SemanticSuccessBrush", "Selected"));
        stats.Children.Add(CreateStat(1, "TotalTransactionCount", "TextPrimaryBrush", "Total"));
        body.Children.Add(stats);

        var divider = new Border { Height = 1, Margin = new Thickness(0, 4) };
        BindResource(divider, Border.BackgroundProperty, "BorderSubtleBrush");
        body.Children.Add(divider);

        var details = new StackPanel { Spacing = 6 };
        details.Children.Add(CreateDetailRow(Symbol.CheckmarkCircle, "SemanticSuccessBrush", "ClearedTransactionCount", " transactions matched/cleared"));

        var attentionRow = CreateDetailRow(Symbol.Warning, "SemanticWarningBrush", "AISuggestions.Count", " items need your attention");
        // The row's own text is built by CreateDetailRow; this extra binding hides the whole row
        // when there are no suggestions.
        attentionRow.Bind(Visual.IsVisibleProperty, new Binding("AISuggestions.Count"));
        details.Children.Add(attentionRow);

        details.Children.Add(CreateDetailRow(Symbol.Info, "TextTertiaryBrush", "UnclearedTransactionCount", " items to review"));
        body.Children.Add(details);

        card.Child = body;
        return card;
    }

    /// <summary>
    /// Builds one centered statistic: a large bound number above a small fixed caption. For
    /// example, CreateStat(1, "TotalTransactionCount", ...) places the total in grid column 1 with
    /// "Total" beneath it.
    /// </summary>
    private static StackPanel CreateStat(int column, string valuePath, string valueBrushKey, string label)
    {
        var stat = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Spacing = 2 };
        Grid.SetColumn(stat, column);

        var value = new TextBlock
        {
            FontSize = 24,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        value.Bind(TextBlock.TextProperty, new Binding(valuePath));
        BindResource(value, TextBlock.ForegroundProperty, valueBrushKey);
        stat.Children.Add(value);

        var caption = new TextBlock
        {
            Text = label,
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        BindResource(caption, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        stat.Children.Add(caption);

        return stat;
    }

    /// <summary>
    /// Combines the bound count and the fixed suffix as inlines of one TextBlock, so they render as
    /// a single sentence. Only the count run is medium weight.
    /// </summary>
    private static StackPanel CreateDetailRow(Symbol symbol, string iconBrushKey, string countPath, string suffix)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        row.Children.Add(CreateIcon(symbol, 14, iconBrushKey));

        var text = new TextBlock { FontSize = 12 };
        BindResource(text, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var count = new Run { FontWeight = FontWeight.Medium };
        count.Bind(Run.TextProperty, new Binding(countPath));
        text.Inlines = new InlineCollection { count, " ", new Run(suffix) };

        row.Children.Add(text);
        return row;
    }

    /// <summary>
    /// The whole card is gated by ShowNextSteps. Inside it, two status cards bound to IsBalanced
    /// and !IsBalanced mean at most one of them is visible.
    /// </summary>
    private static Border CreateNextStepsCard()
    {
        var card = CreateCard();
        card.Bind(Visual.IsVisibleProperty, new Binding("ShowNextSteps"));

        var body = new StackPanel { Spacing = 12 };
        body.Children.Add(CreateSectionHeader("NEXT STEPS"));

        var readyDescription = new TextBlock
        {
            Text = "All transactions matched. Click Complete to finalize this reconciliation.",
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
        };
        BindResource(readyDescription, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        body.Children.Add(CreateStatusCard(
            "IsBalanced",
            "SemanticSuccessMutedBrush",
            Symbol.CheckmarkCircle,
            "SemanticSuccessBrush",
            "Ready to Complete!",
            readyDescription,
            CreateActionButton("CompleteReconciliationCommand", "SemanticSuccessBrush", Symbol.Checkmark, "Complete")));

        var reviewDescription = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
        };
        BindResource(reviewDescription, TextBlock.ForegroundProperty, "TextSecondaryBrush");

        // FormattedDifference is shown as bound, so any currency or sign formatting comes from the
        // view model, not from this layout.
        var difference = new Run { FontWeight = FontWeight.Medium };
        difference.Bind(Run.TextProperty, new Binding("FormattedDifference"));
        reviewDescription.Inlines = new InlineCollection
        {
            new Run("Difference of"),
            " ",
            difference,
            " ",
            new Run("found. Use Advanced View to match individual transactions or add missing ones."),
        };

        body.Children.Add(CreateStatusCard(
            "!IsBalanced",
            "SemanticWarningMutedBrush",
            Symbol.Warning,
            "SemanticWarningBrush",
            "Review Required",
            reviewDescription,
            CreateActionButton("CreateAdjustmentCommand", "AccentPrimaryBrush", Symbol.Add, "Create Adjustment")));

        card.Child = body;
        return card;
    }

    /// <summary>
    /// Builds a three-column row with the icon, the heading over the description, and the action
    /// button. The accent key colors both the icon and the heading, so each status keeps a single
    /// tint.
    /// </summary>
    private static Border CreateStatusCard(
        string visibilityPath,
        string backgroundKey,
        Symbol symbol,
        string accentKey,
        string title,
        TextBlock description,
        Button action)
    {
        var card = new Border { Padding = new Thickness(16) };
        card.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        BindResource(card, Border.BackgroundProperty, backgroundKey);
        BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

        var icon = CreateIcon(symbol, 24, accentKey);
        icon.VerticalAlignment = VerticalAlignment.Center;
        icon.Margin = new Thickness(0, 0, 12, 0);
        Grid.SetColumn(icon, 0);
        grid.Children.Add(icon);

        var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(texts, 1);

        var heading = new TextBlock
        {
            Text = title,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
        };
        BindResource(heading, TextBlock.ForegroundProperty, accentKey);
        texts.Children.Add(heading);
        texts.Children.Add(description);
        grid.Children.Add(texts);

        Grid.SetColumn(action, 2);
        grid.Children.Add(action);

        card.Child = grid;
        return card;
    }

    /// <summary>
    /// Builds a filled button whose command is looked up by name on an ancestor's DataContext
    /// rather than on the button's own.
    /// </summary>
    private static Button CreateActionButton(string commandName, string backgroundKey, Symbol symbol, string label)
    {
        var button = new Button
        {
            Padding = new Thickness(16, 8),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // FindAncestor walks up to the nearest ScrollViewer, which is the content scroller built
        // by CreateContent, and reads the named command from its DataContext. If no ancestor is
        // found or the path fails, Command falls back to null and the button has no command.
        button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ScrollViewer) },
            FallbackValue = null,
        });
        BindResource(button, TemplatedControl.BackgroundProperty, backgroundKey);
        BindResource(button, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        BindResource(button, TemplatedControl.CornerRadiusProperty, "RadiusMedium");

        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        // No brush key is given, so CreateIcon sets no foreground binding on this icon, unlike the
        // other icons.
        content.Children.Add(CreateIcon(symbol, 14));
        content.Children.Add(new TextBlock { Text = label, FontWeight = FontWeight.Medium });
        button.Content = content;

        return button;
    }

    /// <summary>
    /// Shown through the negated suggestion count, so it appears only when AISuggestions has no
    /// items.
    /// </summary>
    private static Border CreateNoIssuesCard()
    {
        var card = new Border { Padding = new Thickness(16) };
        card.Bind(Visual.IsVisibleProperty, new Binding("!AISuggestions.Count"));
        BindResource(card, Border.BackgroundProperty, "SemanticSuccessMutedBrush");
        BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        row.Children.Add(CreateIcon(Symbol.CheckmarkCircle, 20, "SemanticSuccessBrush"));

        var text = new TextBlock
        {
            Text = "No issues detected. Your reconciliation looks good!",
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
        };
        BindResource(text, TextBlock.ForegroundProperty, "SemanticSuccessBrush");
        row.Children.Add(text);

        card.Child = row;
        return card;
    }

    /// <summary>
    /// Builds the feedback notice. Its controls are kept in fields and registered by name so other
    /// code can reach them directly or through the name scope.
    /// </summary>
    private Border CreateLearningFeedbackPanel(NameScope nameScope)
    {
        // IsVisible starts false as a local value, and this layout binds nothing to it, so the
        // panel stays hidden until something sets it explicitly.
        LearningFeedbackPanel = new Border
        {
            Name = "LearningFeedbackPanel",
            IsVisible = false,
            Padding = new Thickness(16),
        };
        // Registration has to happen before InitializeComponent calls Complete on the scope. That
        // is why this panel is built inside CreateContent, before the scope is completed.
        nameScope.Register("LearningFeedbackPanel", LearningFeedbackPanel);
        BindResource(LearningFeedbackPanel, Border.BackgroundProperty, "SemanticSuccessMutedBrush");
        BindResource(LearningFeedbackPanel, Border.CornerRadiusProperty, "RadiusMedium");

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var texts = new StackPanel { Spacing = 4 };
        Grid.SetColumn(texts, 0);

        var heading = new TextBlock
        {
            Text = "Thanks for the feedback!",
            FontSize = 13,
            FontWeight = FontWeight.Medium,
        };
        BindResource(heading, TextBlock.ForegroundProperty, "SemanticSuccessBrush");
        texts.Children.Add(heading);

        // Kept in a field and registered by name, so the default message can be replaced with
        // other text at runtime.
        LearningFeedbackText = new TextBlock
        {
            Name = "LearningFeedbackText",
            Text = "I'll remember this for future reconciliations.",
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
        };
        nameScope.Register("LearningFeedbackText", LearningFeedbackText);
        BindResource(LearningFeedbackText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        texts.Children.Add(LearningFeedbackText);
        grid.Children.Add(texts);

        // The layout gives this button no command or click handler; whatever it does on click must
        // be wired through the field or its registered name.
        DismissFeedbackButton = new Button
        {
            Name = "DismissFeedbackButton",
            Content = "Got it",
            Padding = new Thickness(12, 6),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(DismissFeedbackButton, 1);
        nameScope.Register("DismissFeedbackButton", DismissFeedbackButton);
        BindResource(DismissFeedbackButton, TemplatedControl.BackgroundProperty, "SemanticSuccessBrush");
        BindResource(DismissFeedbackButton, TemplatedControl.ForegroundProperty, "TextInverseBrush");
        BindResource(DismissFeedbackButton, TemplatedControl.CornerRadiusProperty, "RadiusSmall");
        grid.Children.Add(DismissFeedbackButton);

        LearningFeedbackPanel.Child = grid;
        return LearningFeedbackPanel;
    }

    /// <summary>
    /// Shared base for the summary and next-steps cards: padding, background and corner radius,
    /// with the child left for the caller to set.
    /// </summary>
    private static Border CreateCard()
    {
        var card = new Border { Padding = new Thickness(16) };
        BindResource(card, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");
        return card;
    }

    /// <summary>
    /// Small, spaced, tertiary-colored caption used above each card's content.
    /// </summary>
    private static TextBlock CreateSectionHeader(string text)
    {
        var header = new TextBlock
        {
            Text = text,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            LetterSpacing = 1,
        };
        BindResource(header, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        return header;
    }

    /// <summary>
    /// A null brushKey skips the foreground binding entirely, leaving the icon's foreground to
    /// whatever it would otherwise use.
    /// </summary>
    private static SymbolIcon CreateIcon(Symbol symbol, double fontSize, string? brushKey = null)
    {
        var icon = new SymbolIcon { Symbol = symbol, FontSize = fontSize };
        if (brushKey != null)
        {
            BindResource(icon, FAIconElement.ForegroundProperty, brushKey);
        }

        return icon;
    }

    /// <summary>
    /// A DynamicResourceExtension binding looks up the key from the target's position in the
    /// logical tree and re-applies the value when that resource changes. Resource values are
    /// therefore resolved only after the control is attached, not at the moment this call runs.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
    {
        target.Bind(property, new DynamicResourceExtension(resourceKey));
    }
}
