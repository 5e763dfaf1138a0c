/*
 * Builds the setup wizard dialog entirely in code as a rounded, shadowed border around a three-row
 * grid holding a header, a scrolling body and a footer. Every text, command and visibility flag is
 * a name-based binding resolved against the control's DataContext, and every colour is a dynamic
 * resource lookup, so neither needs to exist while the tree is built. The flags IsOnWelcomeScreen
 * and IsOnCompletionScreen switch the body between the welcome page, the current step's view model
 * and the completion page, and also decide which header and footer parts show. The static builder
 * methods share no state; each returns a detached subtree that its caller places by setting grid
 * rows or columns.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Setup;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;

namespace RenlaRa.Desktop.Views.Setup;

/// <summary>
/// Dialog view for the setup wizard.
/// </summary>
public partial class SetupWizardDialog : UserControl
{
    /// <summary>
    /// Builds the whole visual tree at construction. The view model can be assigned later as
    /// DataContext, and the bindings pick it up when it arrives.
    /// </summary>
    public SetupWizardDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Creates the root border and the grid, then sets Content last so the finished tree is
    /// attached in one step. The root is clamped to a width of 950–1000 and a height of 650–750, so
    /// a step taller than that scrolls inside the body row instead of growing the dialog.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            BoxShadow = BoxShadows.Parse("0 8 32 0 #40000000"),
            MinWidth = 950,
            MaxWidth = 1000,
            MinHeight = 650,
            MaxHeight = 750
        };
        BindResource(root, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        BindResource(root, Border.BorderBrushProperty, "BorderDefaultBrush");

        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        layout.Children.Add(BuildHeader());
        layout.Children.Add(BuildBody());
        layout.Children.Add(BuildFooter());

        root.Child = layout;
        Content = root;
    }

    /// <summary>
    /// Returns the top bar. It has three columns: a fixed badge, the title and progress text
    /// filling the middle, and a close button pinned right. Its only live data is StepTitle,
    /// ProgressText, IsOnWelcomeScreen and SkipSetupCommand.
    /// </summary>
    private static Control BuildHeader()
    {
        var header = new Border
        {
            Padding = new Thickness(24, 20),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // Each builder sets its own grid row. The order in which InitializeComponent adds the
        // children does not affect placement, but a builder that omitted this would land in row 0
        // on top of the header.
        Grid.SetRow(header, 0);
        BindResource(header, Border.BorderBrushProperty, "BorderDefaultBrush");

        // "Auto,*,Auto" lets the titles column take whatever width the badge and close button
        // leave. Long titles are clipped or wrapped there instead of pushing the button out.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

        var badge = new Border
        {
            Width = 48,
            Height = 48,
            CornerRadius = new CornerRadius(8),
            Margin = new Thickness(0, 0, 16, 0)
        };
        Grid.SetColumn(badge, 0);
        BindResource(badge, Border.BackgroundProperty, "AccentPrimaryBrush");
        // Centering the icon inside the fixed 48×48 badge keeps it in the middle whatever size the
        // glyph measures.
        var badgeIcon = CreateIcon((Symbol)1652, 24, "TextOnAccentBrush");
        badgeIcon.HorizontalAlignment = HorizontalAlignment.Center;
        badgeIcon.VerticalAlignment = VerticalAlignment.Center;
        badge.Child = badgeIcon;
        grid.Children.Add(badge);

        var titles = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(titles, 1);

        var title = new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold };
        // The title text follows the view model's StepTitle and updates on each step change
        // without code here.
        title.Bind(TextBlock.TextProperty, new Binding("StepTitle"));
        BindResource(title, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        titles.Children.Add(title);

        var subtitle = new TextBlock { FontSize = 12 };
        subtitle.Bind(TextBlock.TextProperty, new Binding("ProgressText"));
        BindResource(subtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        // The subtitle is hidden on the welcome step, so only StepTitle shows there.
        subtitle.Bind(Visual.IsVisibleProperty, new Binding("!IsOnWelcomeScreen"));
        titles.Children.Add(subtitle);
        grid.Children.Add(titles);

        // The close button carries no text, only an icon, so the tooltip set below is its only
        // label.
        var closeButton = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(8),
            VerticalAlignment = VerticalAlignment.Top,
            Content = CreateIcon((Symbol)112, 20, null)
        };
        Grid.SetColumn(closeButton, 2);
        // The close button runs the same SkipSetupCommand as the welcome page's "Skip Setup"
        // button. Dismissing the dialog from the header therefore counts as skipping setup on
        // every step.
        closeButton.Bind(Button.CommandProperty, new Binding("SkipSetupCommand"));
        ToolTip.SetTip(closeButton, "Skip Setup");
        grid.Children.Add(closeButton);

        header.Child = grid;
        return header;
    }

    /// <summary>
    /// Returns the middle row, a scroll viewer around a single Panel that overlays the welcome
    /// page, the step host and the completion page in the same area.
    /// </summary>
    private static Control BuildBody()
    {
        // Disabling horizontal scrolling constrains the content to the viewport width, so wrapped
        // text and stretched buttons size to the dialog. Vertical scrolling appears only when a
        // page is taller than the row.
        var scroller = new ScrollViewer
        {
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            Padding = new Thickness(32, 24)
        };
        Grid.SetRow(scroller, 1);

        // Panel lays every child over the same space, and later children draw above earlier ones.
        // The completion page therefore sits on top of the step content if both are visible.
        var panel = new Panel();
        panel.Children.Add(BuildWelcomePage());

        var stepContent = new ContentControl
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };
        // The page for each step comes from the view model as CurrentStepViewModel. Only the welcome
        // and complete pages are built here, so a new step needs no change to this view.
        stepContent.Bind(ContentControl.ContentProperty, new Binding("CurrentStepViewModel"));
        // The welcome page, the step content and the complete page share one Panel and are stacked
        // in the same cell. Their IsVisible bindings must keep at most one of them showing. The
        // step content is hidden only by IsOnWelcomeScreen, so on the complete step it stays visible
        // unless CurrentStepViewModel is null there.
        stepContent.Bind(Visual.IsVisibleProperty, new Binding("!IsOnWelcomeScreen"));
        panel.Children.Add(stepContent);

        panel.Children.Add(BuildCompletePage());

        scroller.Content = panel;
        return scroller;
    }

    /// <summary>
    /// Returns the first page. It shows only while IsOnWelcomeScreen is true, and its two buttons
    /// are the only way forward from it because the footer is hidden on that screen.
    /// </summary>
    private static Control BuildWelcomePage()
    {
        var page = new StackPanel
        {
            Spacing = 32,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 600
        };
        // This is the exact opposite of the step content's and footer's "!IsOnWelcomeScreen"
        // bindings. One flag thus swaps the whole body and footer between the welcome state and
        // the step state.
        page.Bind(Visual.IsVisibleProperty, new Binding("IsOnWelcomeScreen"));

        var intro = new StackPanel { Spacing = 16, HorizontalAlignment = HorizontalAlignment.Center };
        var introIcon = CreateIcon((Symbol)1682, 64, "AccentPrimaryBrush");
        introIcon.HorizontalAlignment = HorizontalAlignment.Center;
        intro.Children.Add(introIcon);

        var heading = new TextBlock
        {
            Text = "Let's get you set up!",
            FontSize = 24,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(heading, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        intro.Children.Add(heading);

        var description = new TextBlock
        {
            Text = "This wizard will help you configure OtterLedger to match your needs. You can skip any step and configure it later in Settings.",
            FontSize = 14,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 500
        };
        BindResource(description, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        intro.Children.Add(description);
        page.Children.Add(intro);

        var overview = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(24)
        };
        BindResource(overview, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        var overviewContent = new StackPanel { Spacing = 12 };
        var overviewTitle = new TextBlock
        {
            Text = "WHAT WE'LL CONFIGURE",
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            LetterSpacing = 1
        };
        BindResource(overviewTitle, TextBlock.ForegroundProperty, "TextTertiaryBrush");
        overviewContent.Children.Add(overviewTitle);

        // The grid has two columns and four rows but holds seven features, filled row by row. The
        // cell at row 3, column 1 stays empty, and an eighth feature would fit there without
        // changing the definitions.
        var features = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto")
        };
        features.Children.Add(CreateFeature(0, 0, (Symbol)215, "Your business type"));
        features.Children.Add(CreateFeature(0, 1, (Symbol)1476, "Amazon Business order matching"));
        features.Children.Add(CreateFeature(1, 0, (Symbol)786, "Bank connections"));
        features.Children.Add(CreateFeature(1, 1, (Symbol)1544, "Investment tracking"));
        features.Children.Add(CreateFeature(2, 0, (Symbol)45, "AI categorization"));
        features.Children.Add(CreateFeature(2, 1, (Symbol)474, "Data import"));
        features.Children.Add(CreateFeature(3, 0, (Symbol)1548, "Automatic backups"));
        overviewContent.Children.Add(features);

        overview.Child = overviewContent;
        page.Children.Add(overview);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 16,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        var getStartedButton = new Button
        {
            Content = "Get Started",
            Padding = new Thickness(32, 12),
            FontWeight = FontWeight.SemiBold,
            CornerRadius = new CornerRadius(6)
        };
        // GetStartedCommand is the welcome page's way into the steps. The view model must clear
        // IsOnWelcomeScreen for the step content and footer to appear.
        getStartedButton.Bind(Button.CommandProperty, new Binding("GetStartedCommand"));
        BindResource(getStartedButton, Button.BackgroundProperty, "AccentPrimaryBrush");
        BindResource(getStartedButton, Button.ForegroundProperty, "TextOnAccentBrush");
        actions.Children.Add(getStartedButton);

        var skipSetupButton = new Button
        {
            Content = "Skip Setup",
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(24, 12),
            CornerRadius = new CornerRadius(6)
        };
        skipSetupButton.Bind(Button.CommandProperty, new Binding("SkipSetupCommand"));
        BindResource(skipSetupButton, Button.BorderBrushProperty, "BorderDefaultBrush");
        actions.Children.Add(skipSetupButton);

        page.Children.Add(actions);
        return page;
    }

    /// <summary>
    /// Returns the final page, shown while IsOnCompletionScreen is true. It offers three next
    /// actions, each a full-width button bound to its own view model command.
    /// </summary>
    private static Control BuildCompletePage()
    {
        var page = new StackPanel
        {
            Spacing = 24,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 600
        };
        // While this is true, the footer's progress dots and Skip/Continue pair are hidden. The
        // footer itself stays visible, keeping the checkbox and, if CanGoBack allows, the Back
        // button.
        page.Bind(Visual.IsVisibleProperty, new Binding("IsOnCompletionScreen"));

        var intro = new StackPanel { Spacing = 16, HorizontalAlignment = HorizontalAlignment.Center };
        var successIcon = CreateIcon((Symbol)82, 64, "SemanticSuccessBrush");
        successIcon.HorizontalAlignment = HorizontalAlignment.Center;
        intro.Children.Add(successIcon);

        var heading = new TextBlock
        {
            Text = "You're all set!",
            FontSize = 24,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(heading, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        intro.Children.Add(heading);

        var description = new TextBlock
        {
            Text = "Your OtterLedger is configured and ready to use. What would you like to do next?",
            FontSize = 14,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 450
        };
        BindResource(description, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        intro.Children.Add(description);
        page.Children.Add(intro);

        var options = new StackPanel { Spacing = 12 };

        // The sync button's subtitle gets no brush of its own. It inherits the button's on-accent
        // foreground and is dimmed only through Opacity 0.8, whereas the other two subtitles bind
        // the secondary text brush directly.
        var syncButton = CreateOptionButton("SyncBankTransactionsCommand");
        BindResource(syncButton, Button.BackgroundProperty, "AccentPrimaryBrush");
        BindResource(syncButton, Button.ForegroundProperty, "TextOnAccentBrush");
        var syncSubtitle = new TextBlock { Text = "Start downloading recent transactions", FontSize = 12, Opacity = 0.8 };
        syncButton.Content = CreateOptionContent(CreateIcon((Symbol)447, 20, null), "Sync Bank Transactions", syncSubtitle);
        options.Children.Add(syncButton);

        var tourButton = CreateOptionButton("TakeQuickTourCommand");
        BindResource(tourButton, Button.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(tourButton, Button.BorderBrushProperty, "BorderDefaultBrush");
        tourButton.BorderThickness = new Thickness(1);
        var tourSubtitle = new TextBlock { Text = "5-minute overview of the main features", FontSize = 12 };
        BindResource(tourSubtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        tourButton.Content = CreateOptionContent(CreateIcon((Symbol)234, 20, "AccentPrimaryBrush"), "Take a Quick Tour", tourSubtitle);
        options.Children.Add(tourButton);

        var dashboardButton = CreateOptionButton("GoToDashboardCommand");
        dashboardButton.Background = Brushes.Transparent;
        BindResource(dashboardButton, Button.BorderBrushProperty, "BorderDefaultBrush");
        dashboardButton.BorderThickness = new Thickness(1);
        var dashboardSubtitle = new TextBlock { Text = "Start exploring on your own", FontSize = 12 };
        BindResource(dashboardSubtitle, TextBlock.ForegroundProperty, "TextSecondaryBrush");
        dashboardButton.Content = CreateOptionContent(CreateIcon((Symbol)157, 20, "TextSecondaryBrush"), "Go to Dashboard", dashboardSubtitle);
        options.Children.Add(dashboardButton);

        page.Children.Add(options);
        return page;
    }

    /// <summary>
    /// Returns the bottom bar. It is hidden on the welcome screen and holds, from left to right,
    /// the "don't show" checkbox, the progress dots, Back, and the Skip/Continue pair.
    /// </summary>
    private static Control BuildFooter()
    {
        var footer = new Border
        {
            Padding = new Thickness(24, 16),
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        Grid.SetRow(footer, 2);
        BindResource(footer, Border.BorderBrushProperty, "BorderDefaultBrush");
        BindResource(footer, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        footer.Bind(Visual.IsVisibleProperty, new Binding("!IsOnWelcomeScreen"));

        // The first column takes all remaining width, so the checkbox text can grow while the
        // three Auto columns stay packed against the right edge.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto") };

        var dontShowCheckBox = new CheckBox
        {
            Content = "Don't show this when creating new databases",
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(dontShowCheckBox, 0);
        // Binds to DontShowAgain with the default binding mode, which for
        // CheckBox.IsChecked writes the user's choice back to the view model.
        dontShowCheckBox.Bind(CheckBox.IsCheckedProperty, new Binding("DontShowAgain"));
        BindResource(dontShowCheckBox, CheckBox.ForegroundProperty, "TextSecondaryBrush");
        grid.Children.Add(dontShowCheckBox);

        var progress = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 24, 0)
        };
        Grid.SetColumn(progress, 1);
        // The dots and the Skip/Continue pair hide on the complete step, where the option buttons
        // replace them. The Back button is not tied to IsOnCompletionScreen and relies on CanGoBack
        // alone.
        progress.Bind(Visual.IsVisibleProperty, new Binding("!IsOnCompletionScreen"));
        // Exactly ten dots are created whatever the number of steps in the view model. Each dot
        // passes its own 1-based number as a string parameter, "1" through "10", to
        // StepOpacityConverter along with CurrentStep, and the converter alone decides each dot's
        // opacity.
        for (var step = 1; step <= 10; step++)
        {
            var dot = new Ellipse { Width = 8, Height = 8 };
            BindResource(dot, Shape.FillProperty, "AccentPrimaryBrush");
            dot.Bind(Visual.OpacityProperty, new Binding("CurrentStep")
            {
                Converter = StepOpacityConverter.Instance,
                ConverterParameter = step.ToString()
            });
            progress.Children.Add(dot);
        }
        grid.Children.Add(progress);

        var backButton = new Button
        {
            Content = "Back",
            Padding = new Thickness(24, 10),
            MinWidth = 100,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Margin = new Thickness(0, 0, 12, 0)
        };
        Grid.SetColumn(backButton, 2);
        backButton.Bind(Button.CommandProperty, new Binding("GoBackCommand"));
        BindResource(backButton, Button.BackgroundProperty, "BackgroundPrimaryBrush");
        BindResource(backButton, Button.BorderBrushProperty, "BorderDefaultBrush");
        // Visibility follows CanGoBack only. When it is false the button collapses and its column,
        // being Auto, shrinks to nothing, so Skip/Continue shift into that space.
        backButton.Bind(Visual.IsVisibleProperty, new Binding("CanGoBack"));
        grid.Children.Add(backButton);

        var navigation = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        Grid.SetColumn(navigation, 3);
        // Hiding this panel on the completion screen leaves the option buttons as the only way out
        // of the final page besides the header's close button.
        navigation.Bind(Visual.IsVisibleProperty, new Binding("!IsOnCompletionScreen"));

        var skipButton = new Button
        {
            Content = "Skip",
            Padding = new Thickness(16, 10),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6)
        };
        skipButton.Bind(Button.CommandProperty, new Binding("SkipStepCommand"));
        BindResource(skipButton, Button.BorderBrushProperty, "BorderDefaultBrush");
        navigation.Children.Add(skipButton);

        var continueButton = new Button
        {
            Content = "Continue",
            Padding = new Thickness(24, 10),
            MinWidth = 120,
            CornerRadius = new CornerRadius(6)
        };
        continueButton.Bind(Button.CommandProperty, new Binding("GoNextCommand"));
        BindResource(continueButton, Button.BackgroundProperty, "AccentPrimaryBrush");
        BindResource(continueButton, Button.ForegroundProperty, "TextOnAccentBrush");
        // Continue is usable only while CanContinue is true. A Button's command can also disable
        // it through CanExecute, so both must allow the click.
        continueButton.Bind(InputElement.IsEnabledProperty, new Binding("CanContinue"));
        navigation.Children.Add(continueButton);

        grid.Children.Add(navigation);

        footer.Child = grid;
        return footer;
    }

    /// <summary>
    /// Places one icon-and-label pair at the given row and column of the caller's grid. The
    /// arguments are row first, then column, so CreateFeature(2, 1, …) lands in the third row,
    /// right column.
    /// </summary>
    private static Control CreateFeature(int row, int column, Symbol symbol, string text)
    {
        var item = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(0, 4)
        };
        Grid.SetRow(item, row);
        Grid.SetColumn(item, column);
        item.Children.Add(CreateIcon(symbol, 16, "AccentPrimaryBrush"));
        item.Children.Add(new TextBlock { Text = text });
        return item;
    }

    /// <summary>
    /// Creates a stretched button bound to the named command and leaves content and colours to the
    /// caller. The three completion options share shape and padding but differ in styling.
    /// </summary>
    private static Button CreateOptionButton(string commandPath)
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(16, 14),
            CornerRadius = new CornerRadius(6)
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Lays the icon to the left of a bold title stacked over the given subtitle. The caller builds
    /// the subtitle so it can choose that text's own brush or opacity.
    /// </summary>
    private static Control CreateOptionContent(SymbolIcon icon, string title, TextBlock subtitle)
    {
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        content.Children.Add(icon);

        var texts = new StackPanel();
        texts.Children.Add(new TextBlock { Text = title, FontWeight = FontWeight.SemiBold });
        texts.Children.Add(subtitle);
        content.Children.Add(texts);
        return content;
    }

    /// <summary>
    /// Wraps a symbol at the given font size. A null key skips the foreground binding and leaves
    /// the icon's Foreground at whatever it would otherwise be, as the close button and the sync
    /// option rely on.
    /// </summary>
    private static SymbolIcon CreateIcon(Symbol symbol, double size, string? foregroundKey)
    {
        var icon = new SymbolIcon { Symbol = symbol, FontSize = size };
        if (foregroundKey != null)
        {
            BindResource(icon, FAIconElement.ForegroundProperty, foregroundKey);
        }
        return icon;
    }

    /// <summary>
    /// Binds the property through a DynamicResourceExtension, not a fixed value. The key is
    /// resolved through the resource lookup from the target's position in the tree and re-resolved
    /// when those resources change, so theme switches recolour the dialog without rebuilding it.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        target.Bind(property, new DynamicResourceExtension(key));
    }
}
