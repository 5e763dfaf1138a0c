/*
 * Builds the preview step's whole visual tree in code: a scrolling grid with three status boxes on
 * top (errors, warnings, ready) and, below them, summary cards, an account table and a date-range
 * bar. Every displayed value comes from a binding resolved by property path against the control's
 * DataContext, so that context must expose HasErrors, HasWarnings, HasValidationIssues,
 * ValidationIssues, Preview.*, AccountPreviews and DateRangeText. Colors, corner radii and the
 * number font are looked up by resource key through BindResource, so they follow the active theme.
 * List rows are produced per item by the BuildValidationErrorItem, BuildValidationWarningItem and
 * BuildAccountPreviewRow methods.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Desktop.ViewModels.Import.QboMigration;

namespace RenlaRa.Desktop.Views.Import.QboMigration;

public partial class QboPreviewStepView : UserControl
{
    /// <summary>
    /// Because the root grid sits inside a vertically scrolling ScrollViewer, it is measured
    /// without a height limit, so the star row does not fill a fixed area; the details scroll
    /// together with the status boxes.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(24, 16, 24, 16)
        };

        var statusPanel = new StackPanel { Spacing = 16 };
        Grid.SetRow(statusPanel, 0);
        statusPanel.Children.Add(CreateValidationErrorsBox());
        statusPanel.Children.Add(CreateWarningsBox());
        statusPanel.Children.Add(CreateSuccessBox());
        root.Children.Add(statusPanel);

        var detailsPanel = new StackPanel
        {
            Spacing = 20,
            Margin = new Thickness(0, 20, 0, 0)
        };
        Grid.SetRow(detailsPanel, 1);
        detailsPanel.Children.Add(CreateSummaryCards());
        detailsPanel.Children.Add(CreateAccountPreviewTable());
        detailsPanel.Children.Add(CreateDateRangeBar());
        root.Children.Add(detailsPanel);

        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = root
        };
    }

    /// <summary>
    /// The box's visibility follows HasErrors, while its list shows the ValidationIssues collection
    /// with one templated control per issue.
    /// </summary>
    private Border CreateValidationErrorsBox()
    {
        var textPanel = new StackPanel { Spacing = 8 };
        textPanel.Children.Add(CreateTextBlock("Validation Errors", 15, FontWeight.SemiBold, "SemanticErrorBrush"));
        textPanel.Children.Add(CreateTextBlock("Please fix the following issues before importing:", 13, null, "TextSecondaryBrush"));

        // The template ignores its arguments and builds a new control for each item; that control
        // gets the ValidationIssueViewModel as its DataContext, so the control's own bindings
        // resolve against the issue.
        var errorList = new ItemsControl
        {
            Margin = new Thickness(0, 8, 0, 0),
            ItemTemplate = new FuncDataTemplate<ValidationIssueViewModel>((_, _) => BuildValidationErrorItem())
        };
        errorList.Bind(ItemsControl.ItemsSourceProperty, new Binding("ValidationIssues"));
        textPanel.Children.Add(errorList);

        return CreateStatusBox("SemanticErrorMutedBrush", "HasErrors", Symbol.ErrorCircle, "SemanticErrorBrush", textPanel);
    }

    private Border CreateWarningsBox()
    {
        var textPanel = new StackPanel { Spacing = 8 };
        textPanel.Children.Add(CreateTextBlock("Warnings", 15, FontWeight.SemiBold, "SemanticWarningBrush"));

        var warningList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ValidationIssueViewModel>((_, _) => BuildValidationWarningItem())
        };
        // This binds the same ValidationIssues collection as the errors list, and nothing here
        // filters it, so each issue produces one templated item in both lists.
        warningList.Bind(ItemsControl.ItemsSourceProperty, new Binding("ValidationIssues"));
        textPanel.Children.Add(warningList);

        return CreateStatusBox("SemanticWarningMutedBrush", "HasWarnings", Symbol.Warning, "SemanticWarningBrush", textPanel);
    }

    private static Border CreateSuccessBox()
    {
        var textPanel = new StackPanel { Spacing = 4 };
        textPanel.Children.Add(CreateTextBlock("Ready to Import", 15, FontWeight.SemiBold, "SemanticSuccessBrush"));
        textPanel.Children.Add(CreateTextBlock("All validation checks passed. Click 'Import Now' to begin the migration.", 13, null, "TextSecondaryBrush"));

        // The leading "!" is Avalonia's binding negation, so this box is visible only while
        // HasValidationIssues is false.
        return CreateStatusBox("SemanticSuccessMutedBrush", "!HasValidationIssues", Symbol.CheckmarkCircle, "SemanticSuccessBrush", textPanel);
    }

    /// <summary>
    /// Shared shell for all three status boxes: an Auto column holds the 24-pixel icon with a
    /// 16-pixel gap, and a star column holds the caller's text panel. The visibilityPath is bound
    /// straight to IsVisible, so the view model alone decides which boxes appear.
    /// </summary>
    private static Border CreateStatusBox(string backgroundKey, string visibilityPath, Symbol symbol, string accentKey, StackPanel textPanel)
    {
        var border = new Border { Padding = new Thickness(16) };
        BindResource(border, Border.BackgroundProperty, backgroundKey);
        BindResource(border, Border.CornerRadiusProperty, "RadiusMedium");
        border.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };

        var icon = CreateIcon(symbol, 24, accentKey);
        icon.Margin = new Thickness(0, 0, 16, 0);
        Grid.SetColumn(icon, 0);
        grid.Children.Add(icon);

        Grid.SetColumn(textPanel, 1);
        grid.Children.Add(textPanel);

        border.Child = grid;
        return border;
    }

    /// <summary>
    /// The four cards share equal star columns, and the outer margins are zero. The gaps add up
    /// from adjacent margins: 8+4 = 12 between cards one and two, 4+4 = 8 between two and three,
    /// and 4+8 = 12 between three and four.
    /// </summary>
    private static Grid CreateSummaryCards()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*,*") };

        var transactions = CreateSummaryCard(grid, 0, new Thickness(0, 0, 8, 0), Symbol.Receipt, "Transactions");
        var transactionCount = CreateValueText();
        // N0 adds group separators and drops decimals, so 12345 shows as "12,345" under a culture
        // that uses commas.
        transactionCount.Bind(TextBlock.TextProperty, new Binding("Preview.TotalTransactions") { StringFormat = "{0:N0}" });
        transactions.Children.Add(transactionCount);
        transactions.Children.Add(CreateCountNote("Preview.DuplicateCount", " duplicates will be skipped"));

        var accounts = CreateSummaryCard(grid, 1, new Thickness(4, 0, 4, 0), Symbol.Person, "Accounts");
        accounts.Children.Add(CreateNewCountText("Preview.NewAccountCount"));
        accounts.Children.Add(CreateCountNote("Preview.ExistingAccountCount", " existing will be used"));

        var categories = CreateSummaryCard(grid, 2, new Thickness(4, 0, 4, 0), Symbol.Tag, "Categories");
        categories.Children.Add(CreateNewCountText("Preview.NewCategoryCount"));
        categories.Children.Add(CreateCountNote("Preview.ExistingCategoryCount", " existing will be used"));

        var payees = CreateSummaryCard(grid, 3, new Thickness(8, 0, 0, 0), Symbol.Building, "Payees");
        var payeeCount = CreateValueText();
        payeeCount.Bind(TextBlock.TextProperty, new Binding("Preview.NewPayeeCount") { StringFormat = "{0:N0}" });
        payees.Children.Add(payeeCount);
        payees.Children.Add(CreateTextBlock("will be created", 12, null, "TextTertiaryBrush"));

        return grid;
    }

    /// <summary>
    /// Adds the card to the parent grid itself and returns the inner panel, not the border. The
    /// header is added first, so anything the caller appends lands below the icon and title.
    /// </summary>
    private static StackPanel CreateSummaryCard(Grid parent, int column, Thickness margin, Symbol symbol, string title)
    {
        var card = new Border
        {
            Padding = new Thickness(20),
            Margin = margin
        };
        Grid.SetColumn(card, column);
        BindResource(card, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(card, Border.CornerRadiusProperty, "RadiusMedium");

        var body = new StackPanel { Spacing = 8 };

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        header.Children.Add(CreateIcon(symbol, 20, "AccentPrimaryBrush"));
        var titleText = CreateTextBlock(title, 13, null, "TextSecondaryBrush");
        titleText.VerticalAlignment = VerticalAlignment.Center;
        header.Children.Add(titleText);
        body.Children.Add(header);

        card.Child = body;
        parent.Children.Add(card);
        return body;
    }

    private static TextBlock CreateValueText()
    {
        var textBlock = new TextBlock
        {
            FontSize = 28,
            FontWeight = FontWeight.Bold
        };
        // The value font and color are resource lookups, so a missing key leaves the default font
        // and brush in place.
        BindResource(textBlock, TextBlock.FontFamilyProperty, "JetBrainsMonoFont");
        BindResource(textBlock, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        return textBlock;
    }

    /// <summary>
    /// The count is a bound Run with no StringFormat, unlike the transaction and payee totals. The
    /// trailing Run overrides the block's 28-pixel bold styling with 14-pixel normal weight, so a
    /// count of 5 renders as a large "5" followed by small "new" text.
    /// </summary>
    private static TextBlock CreateNewCountText(string path)
    {
        var textBlock = CreateValueText();
        var count = new Run();
        count.Bind(Run.TextProperty, new Binding(path));
        textBlock.Inlines!.Add(count);
        textBlock.Inlines.Add(" ");
        textBlock.Inlines.Add(new Run(" new")
        {
            FontSize = 14,
            FontWeight = FontWeight.Normal
        });
        return textBlock;
    }

    /// <summary>
    /// The same path drives both the text and IsVisible. The binding converts the count to bool, so
    /// a DuplicateCount of 0 hides the note and 3 shows "3 duplicates will be skipped".
    /// </summary>
    private static TextBlock CreateCountNote(string path, string suffix)
    {
        // Passing null leaves Text unset, so the Inlines added below are the only content.
        var note = CreateTextBlock(null, 12, null, "TextTertiaryBrush");
        note.Bind(Visual.IsVisibleProperty, new Binding(path));
        var count = new Run();
        count.Bind(Run.TextProperty, new Binding(path));
        note.Inlines!.Add(count);
        note.Inlines.Add(" ");
        note.Inlines.Add(new Run(suffix));
        return note;
    }

    /// <summary>
    /// Two star columns split whatever width remains after the fixed 80+100+100+100 = 380 pixels
    /// and the 24 pixels of horizontal header margin. Rows line up under these headers only if
    /// BuildAccountPreviewRow uses the same column layout.
    /// </summary>
    private Border CreateAccountPreviewTable()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(1),
            Padding = new Thickness(16)
        };
        BindResource(border, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        BindResource(border, Border.BorderBrushProperty, "BorderDefaultBrush");
        BindResource(border, Border.CornerRadiusProperty, "RadiusMedium");

        var body = new StackPanel { Spacing = 12 };
        body.Children.Add(CreateTextBlock("Account Import Preview", 14, FontWeight.SemiBold, "TextPrimaryBrush"));

        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,80,100,100,100"),
            Margin = new Thickness(12, 0, 12, 0)
        };
        AddColumnHeader(header, 0, "QBO Account", false);
        AddColumnHeader(header, 1, "ValsaLin Account", false);
        AddColumnHeader(header, 2, "Txns", true);
        AddColumnHeader(header, 3, "Deposits", true);
        AddColumnHeader(header, 4, "Withdrawals", true);
        AddColumnHeader(header, 5, "Balance", true);
        body.Children.Add(header);

        var rows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<AccountPreviewDto>((_, _) => BuildAccountPreviewRow())
        };
        // Each AccountPreviewDto in AccountPreviews becomes the DataContext of one row built by
        // the template.
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("AccountPreviews"));
        body.Children.Add(rows);

        border.Child = body;
        return border;
    }

    private static void AddColumnHeader(Grid grid, int column, string text, bool alignRight)
    {
        var textBlock = CreateTextBlock(text, 11, FontWeight.Medium, "TextTertiaryBrush");
        Grid.SetColumn(textBlock, column);
        // Numeric columns (Txns, Deposits, Withdrawals, Balance) are right-aligned so their
        // headers sit over right-aligned figures.
        if (alignRight)
        {
            textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        }
        grid.Children.Add(textBlock);
    }

    private static Border CreateDateRangeBar()
    {
        var border = new Border { Padding = new Thickness(16) };
        BindResource(border, Border.BackgroundProperty, "BackgroundTertiaryBrush");
        BindResource(border, Border.CornerRadiusProperty, "RadiusMedium");

        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        row.Children.Add(CreateIcon(Symbol.Calendar, 16, "TextSecondaryBrush"));

        // The text is left null so the label and the bound range can be separate Runs, with only
        // the range in medium weight.
        var text = CreateTextBlock(null, 13, null, "TextSecondaryBrush");
        text.Inlines!.Add(new Run("Date range: "));
        text.Inlines.Add(" ");
        var range = new Run { FontWeight = FontWeight.Medium };
        range.Bind(Run.TextProperty, new Binding("DateRangeText"));
        text.Inlines.Add(range);
        row.Children.Add(text);

        border.Child = row;
        return border;
    }

    /// <summary>
    /// Null text or a null weight leaves that property at its default. This lets inline-based
    /// callers fill Inlines themselves, and lets regular-weight labels skip setting FontWeight.
    /// </summary>
    private static TextBlock CreateTextBlock(string? text, double fontSize, FontWeight? fontWeight, string foregroundKey)
    {
        var textBlock = new TextBlock { FontSize = fontSize };
        if (text != null)
        {
            textBlock.Text = text;
        }
        if (fontWeight.HasValue)
        {
            textBlock.FontWeight = fontWeight.Value;
        }
        BindResource(textBlock, TextBlock.ForegroundProperty, foregroundKey);
        return textBlock;
    }

    private static SymbolIcon CreateIcon(Symbol symbol, double fontSize, string foregroundKey)
    {
        var icon = new SymbolIcon
        {
            Symbol = symbol,
            FontSize = fontSize
        };
        // Foreground is bound through the property registered on FluentAvalonia's FAIconElement,
        // which SymbolIcon uses for its glyph color.
        BindResource(icon, global::FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, foregroundKey);
        return icon;
    }

    /// <summary>
    /// GetResourceObservable pushes the resource's current value and then pushes again whenever the
    /// lookup result changes, such as when the control joins the visual tree or the theme switches.
    /// This is why a static resource read is not used here.
    /// </summary>
    private static void BindResource(Control target, AvaloniaProperty property, string resourceKey)
    {
        target.Bind(property, target.GetResourceObservable(resourceKey));
    }
}
