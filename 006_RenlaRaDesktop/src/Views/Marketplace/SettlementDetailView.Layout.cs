/*
 * Builds the settlement detail screen entirely in code, with no markup. The screen has a header
 * with a title, status badges and action buttons, and a scrolling body with summary cards, period
 * and clearing-account cards and a line-item grid. A modal overlay on top of it matches the
 * settlement to a bank deposit. InitializeComponent stacks the page and the overlay in one Panel,
 * and each Build method returns a control tree that places itself in its parent's grid row or
 * column. All data and commands come from the DataContext through string-path bindings, so the
 * view model's names must match these paths, and theme brushes are resolved by key through
 * SetResource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using RenlaRa.Desktop.ViewModels.Marketplace;

namespace RenlaRa.Desktop.Views.Marketplace;

public partial class SettlementDetailView : Avalonia.Controls.UserControl
{
    /// <summary>
    /// The overlay is added after the page, so it is drawn on top of it in the same Panel cell. It
    /// only covers the page while its IsMatchingMode binding is true.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Panel();
        root.Children.Add(BuildPage());
        root.Children.Add(BuildMatchDialog());
        Content = root;
    }

    private Control BuildPage()
    {
        // Row 0 sizes to the header and row 1 takes the remaining height, so only the body scrolls
        // while the header stays put. BuildHeader and BuildBody set their own row numbers, so the
        // order in which they are added does not decide where they sit.
        var page = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        page.Children.Add(BuildHeader());
        page.Children.Add(BuildBody());
        return page;
    }

    private Control BuildHeader()
    {
        // The header background comes from a theme key rather than a fixed color, so it follows
        // resource changes through SetResource.
        var header = new Border { Padding = new Thickness(24, 16) };
        Grid.SetRow(header, 0);
        SetResource(header, Border.BackgroundProperty, "BackgroundSecondaryBrush");

        // The back button and the action buttons size to their content, and the title area in the
        // star column absorbs any extra width.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        header.Child = grid;

        var back = new Button
        {
            Content = "Back",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 16, 0)
        };
        Grid.SetColumn(back, 0);
        // Navigation is left entirely to the bound command; the view attaches no click handler.
        back.Bind(Button.CommandProperty, new Binding("BackToDashboardCommand"));
        grid.Children.Add(back);

        var titleArea = new StackPanel { Spacing = 4 };
        Grid.SetColumn(titleArea, 1);

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        titleRow.Children.Add(CreateText("Settlement Detail", 24, FontWeight.Bold, "TextPrimaryBrush"));
        // Each badge's visibility is bound to its own view-model boolean, so both, one or neither
        // can show at once.
        titleRow.Children.Add(CreateBadge("Reconciled", "SemanticSuccessBrush", new Binding("IsReconciled"), new Thickness(8, 3), 11));
        titleRow.Children.Add(CreateBadge("Has Unmapped Lines", "SemanticWarningBrush", new Binding("HasUnmappedLines"), new Thickness(8, 3), 11));
        titleArea.Children.Add(titleRow);

        var subtitle = CreateText(null, 13, null, "TextSecondaryBrush");
        // The empty fallbacks let the subtitle still format while Settlement or one of its fields
        // cannot be resolved, instead of the whole text failing.
        var subtitleBinding = new MultiBinding { StringFormat = "Settlement {0} | {1}" };
        subtitleBinding.Bindings.Add(new Binding("Settlement.ExternalSettlementId") { FallbackValue = "" });
        subtitleBinding.Bindings.Add(new Binding("Settlement.MarketplaceAccountName") { FallbackValue = "" });
        subtitle.Bind(TextBlock.TextProperty, subtitleBinding);
        titleArea.Children.Add(subtitle);
        grid.Children.Add(titleArea);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actions, 2);
        actions.Children.Add(CreateCommandButton("Export CSV", "ExportToCsvCommand"));
        actions.Children.Add(CreateCommandButton("PDF", "ExportToPdfCommand"));
        actions.Children.Add(CreateCommandButton("Print", "PrintCommand"));
        var match = CreateCommandButton("Match to Deposit", "ShowMatchingModeCommand");
        // The "!" prefix negates the bound value, so the entry point to matching disappears once
        // the settlement is reconciled.
        match.Bind(Visual.IsVisibleProperty, new Binding("!IsReconciled"));
        actions.Children.Add(match);
        grid.Children.Add(actions);

        return header;
    }

    private Control BuildBody()
    {
        // The body sits in row 1 and scrolls as a whole: summary, detail cards and line items in
        // one vertical stack spaced 20 apart.
        var scroll = new ScrollViewer { Padding = new Thickness(24, 16) };
        Grid.SetRow(scroll, 1);

        var content = new StackPanel { Spacing = 20 };
        scroll.Content = content;

        var summary = new StackPanel { Spacing = 12 };
        summary.Children.Add(CreateText("SETTLEMENT SUMMARY", 12, FontWeight.SemiBold, "TextSecondaryBrush"));
        // Five equal columns. The outer cards have 6 on their inner side and the middle cards have
        // 3 on each side, so every gap between neighbours is 6. Net Payout stands out with the
        // accent border brush at thickness 2 instead of 1.
        var cards = new UniformGrid { Columns = 5 };
        cards.Children.Add(CreateSummaryCard("Gross Sales", "Settlement.GrossSales", "SemanticSuccessBrush", new Thickness(0, 0, 6, 0), "BorderDefaultBrush", 1));
        cards.Children.Add(CreateSummaryCard("Fees", "Settlement.TotalFees", "SemanticErrorBrush", new Thickness(3, 0), "BorderDefaultBrush", 1));
        cards.Children.Add(CreateSummaryCard("Refunds", "Settlement.TotalRefunds", "SemanticWarningBrush", new Thickness(3, 0), "BorderDefaultBrush", 1));
        cards.Children.Add(CreateSummaryCard("Tax", "Settlement.TotalTax", "TextPrimaryBrush", new Thickness(3, 0), "BorderDefaultBrush", 1));
        cards.Children.Add(CreateSummaryCard("Net Payout", "Settlement.NetPayout", "AccentPrimaryBrush", new Thickness(6, 0, 0, 0), "AccentPrimaryBrush", 2));
        summary.Children.Add(cards);
        content.Children.Add(summary);

        // Two equal star columns, and each card sets its own column. When the clearing card is
        // hidden, the period card still keeps only the left half.
        var details = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        details.Children.Add(BuildPeriodCard());
        details.Children.Add(BuildClearingAccountCard());
        content.Children.Add(details);

        var lines = new StackPanel { Spacing = 12 };
        lines.Children.Add(CreateText("LINE ITEMS", 12, FontWeight.SemiBold, "TextSecondaryBrush"));
        lines.Children.Add(BuildLineItemsGrid());
        content.Children.Add(lines);

        return scroll;
    }

    private Control BuildPeriodCard()
    {
        // A right margin of 6 here plus the clearing card's left margin of 6 gives a gap of 12
        // between the two cards.
        var card = CreateCard(new Thickness(0, 0, 6, 0));
        Grid.SetColumn(card, 0);

        var panel = new StackPanel { Spacing = 8 };
        card.Child = panel;
        panel.Children.Add(CreateText("PERIOD", 11, FontWeight.SemiBold, "TextSecondaryBrush"));

        var table = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
            Margin = new Thickness(0, 4, 0, 0)
        };
        // Only the last row drops the 4-unit bottom margin, so the table ends flush with the card
        // padding.
        AddPeriodRow(table, 0, "Start:", "Settlement.PeriodStart", new Thickness(0, 0, 12, 4));
        AddPeriodRow(table, 1, "End:", "Settlement.PeriodEnd", new Thickness(0, 0, 12, 4));
        AddPeriodRow(table, 2, "Deposit:", "Settlement.DepositDate", new Thickness(0, 0, 12, 0));
        panel.Children.Add(table);

        return card;
    }

    /// <summary>
    /// Adds a caption in column 0 and a date bound to path in column 1 of the given row. The caller
    /// must have defined that row.
    /// </summary>
    private static void AddPeriodRow(Grid table, int row, string label, string path, Thickness labelMargin)
    {
        var caption = CreateText(label, 12, null, "TextSecondaryBrush");
        caption.Margin = labelMargin;
        Grid.SetRow(caption, row);
        Grid.SetColumn(caption, 0);
        table.Children.Add(caption);

        var value = CreateText(null, 12, null, "TextPrimaryBrush");
        // The format gives an abbreviated month name, the day without a leading zero and a
        // four-digit year.
        value.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = "{0:MMM d yyyy}" });
        Grid.SetRow(value, row);
        Grid.SetColumn(value, 1);
        table.Children.Add(value);
    }

    private Control BuildClearingAccountCard()
    {
        var card = CreateCard(new Thickness(6, 0, 0, 0));
        Grid.SetColumn(card, 1);
        // IsNotNull hides the whole card while there is no clearing-account balance, so the nested
        // ClearingAccountBalance paths below never show against a missing object.
        card.Bind(Visual.IsVisibleProperty, new Binding("ClearingAccountBalance") { Converter = ObjectConverters.IsNotNull });

        var panel = new StackPanel { Spacing = 8 };
        card.Child = panel;
        panel.Children.Add(CreateText("CLEARING ACCOUNT", 11, FontWeight.SemiBold, "TextSecondaryBrush"));

        var name = CreateText(null, 13, null, "TextPrimaryBrush");
        name.Bind(TextBlock.TextProperty, new Binding("ClearingAccountBalance.AccountName"));
        panel.Children.Add(name);

        var balanceRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        balanceRow.Children.Add(CreateText("Balance:", 12, null, "TextSecondaryBrush"));
        var balance = CreateText(null, 14, FontWeight.SemiBold, "TextPrimaryBrush");
        // {0:C} formats the balance in the current culture's currency format.
        balance.Bind(TextBlock.TextProperty, new Binding("ClearingAccountBalance.Balance") { StringFormat = "{0:C}" });
        balanceRow.Children.Add(balance);
        balanceRow.Children.Add(CreateBadge("Balanced", "SemanticSuccessBrush", new Binding("ClearingAccountBalance.IsBalanced"), new Thickness(6, 2), 10));
        panel.Children.Add(balanceRow);

        return card;
    }

    private Control BuildLineItemsGrid()
    {
        // Columns are defined by hand and editing is off. MaxHeight 400 caps the grid, so long
        // statements scroll inside it instead of stretching the outer scroll area.
        var grid = new DataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            MaxHeight = 400
        };
        // Rows come from the view model's Lines collection. IsSortEnabled decides on the next line
        // whether header clicks sort them.
        grid.Bind(DataGrid.ItemsSourceProperty, new Binding("Lines"));
        grid.Bind(DataGrid.CanUserSortColumnsProperty, new Binding("IsSortEnabled"));
        SetResource(grid, TemplatedControl.BorderBrushProperty, "BorderDefaultBrush");

        grid.Columns.Add(new DataGridTextColumn { Header = "Date", Binding = new Binding("PostingDate") { StringFormat = "{0:MMM d}" }, Width = new DataGridLength(80) });
        grid.Columns.Add(new DataGridTextColumn { Header = "Type", Binding = new Binding("TransactionType"), Width = new DataGridLength(120) });
        grid.Columns.Add(new DataGridTextColumn { Header = "Description", Binding = new Binding("AmountDescription"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridTextColumn { Header = "Order", Binding = new Binding("OrderId"), Width = new DataGridLength(120) });
        // A template column has no Binding to sort on, so SortMemberPath names the row property
        // used for sorting. The lambda ignores its arguments and calls BuildLineAmountCell for
        // each cell it creates; the row item reaches that control through the cell's data context.
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Amount",
            Width = new DataGridLength(100),
            SortMemberPath = "Amount",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildLineAmountCell())
        });
        grid.Columns.Add(new DataGridTextColumn { Header = "Category", Binding = new Binding("LineCategory"), Width = new DataGridLength(100) });
        grid.Columns.Add(new DataGridTextColumn { Header = "Confidence", Binding = new Binding("MappingConfidence"), Width = new DataGridLength(90) });

        return grid;
    }

    private Control BuildMatchDialog()
    {
        var overlay = new Panel();
        // The whole dialog, including its background layer, is shown only while IsMatchingMode is
        // true; ShowMatchingModeCommand and CancelMatchingCommand are the bound entry and exit
        // points.
        overlay.Bind(Visual.IsVisibleProperty, new Binding("IsMatchingMode"));

        // A full-size Border with a background lies behind the dialog. Because it has a background
        // it is hit-testable, so clicks do not reach the page underneath.
        overlay.Children.Add(new Border { Background = new ImmutableSolidColorBrush(0xF0000000u) });

        // The fixed 48-unit outer rows and columns keep a margin around the dialog at any window
        // size. The dialog sits centered in the middle cell, between 700 and 900 wide.
        var frame = new Grid
        {
            RowDefinitions = new RowDefinitions("48,*,48"),
            ColumnDefinitions = new ColumnDefinitions("48,*,48")
        };
        overlay.Children.Add(frame);

        var dialog = new Border
        {
            CornerRadius = new CornerRadius(8),
            MinWidth = 700,
            MaxWidth = 900,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetRow(dialog, 1);
        Grid.SetColumn(dialog, 1);
        SetResource(dialog, Border.BackgroundProperty, "BackgroundPrimaryBrush");
        frame.Children.Add(dialog);

        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        dialog.Child = layout;

        // Only the top corners are rounded, matching the dialog's radius of 8; the footer below
        // rounds only the bottom ones.
        var header = new Border { Padding = new Thickness(24, 16), CornerRadius = new CornerRadius(8, 8, 0, 0) };
        Grid.SetRow(header, 0);
        SetResource(header, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        var headerPanel = new StackPanel { Spacing = 4 };
        headerPanel.Children.Add(CreateText("Match to Bank Deposit", 20, FontWeight.Bold, "TextPrimaryBrush"));
        var prompt = CreateText(null, 13, null, "TextSecondaryBrush");
        var promptBinding = new MultiBinding { StringFormat = "Select the bank deposit that matches this settlement's net payout of {0:C}" };
        promptBinding.Bindings.Add(new Binding("Settlement.NetPayout") { FallbackValue = "0" });
        prompt.Bind(TextBlock.TextProperty, promptBinding);
        headerPanel.Children.Add(prompt);
        header.Child = headerPanel;
        layout.Children.Add(header);

        var scroll = new ScrollViewer { MaxHeight = 400 };
        Grid.SetRow(scroll, 1);
        var list = new StackPanel { Spacing = 12, Margin = new Thickness(24, 16) };
        scroll.Content = list;

        var empty = CreateText("No matching deposits found within tolerance.", 13, null, "TextSecondaryBrush");
        // The "!" negation treats Count as a boolean: a count of 0 shows the message, and any
        // positive count, such as 3, hides it. The deposits grid after it stays visible either way
        // and is simply empty.
        empty.Bind(Visual.IsVisibleProperty, new Binding("!MatchSuggestions.Count"));
        empty.HorizontalAlignment = HorizontalAlignment.Center;
        empty.Margin = new Thickness(0, 20);
        list.Children.Add(empty);
        list.Children.Add(BuildDepositsGrid());
        layout.Children.Add(scroll);

        var footer = new Border { Padding = new Thickness(24, 12), CornerRadius = new CornerRadius(0, 0, 8, 8) };
        Grid.SetRow(footer, 2);
        SetResource(footer, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        // The star column takes up the free width and pushes both buttons to the right edge.
        var footerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        footer.Child = footerGrid;

        var cancel = CreateCommandButton("Cancel", "CancelMatchingCommand");
        Grid.SetColumn(cancel, 1);
        cancel.Margin = new Thickness(0, 0, 8, 0);
        footerGrid.Children.Add(cancel);

        var confirm = CreateCommandButton("Match Selected", "MatchToDepositCommand");
        Grid.SetColumn(confirm, 2);
        // Confirm is enabled only while a suggestion is selected. The deposits grid writes
        // SelectedSuggestion, so picking a row enables the button and clearing the selection
        // disables it again.
        confirm.Bind(InputElement.IsEnabledProperty, new Binding("SelectedSuggestion") { Converter = ObjectConverters.IsNotNull });
        footerGrid.Children.Add(confirm);
        layout.Children.Add(footer);

        return overlay;
    }

    private Control BuildDepositsGrid()
    {
        var grid = new DataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            SelectionMode = DataGridSelectionMode.Single,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8)
        };
        grid.Bind(DataGrid.ItemsSourceProperty, new Binding("MatchSuggestions"));
        // TwoWay pushes the user's row choice into SelectedSuggestion and also lets the view model
        // preselect or clear a row. Single selection mode limits the choice to one deposit.
        grid.Bind(DataGrid.SelectedItemProperty, new Binding("SelectedSuggestion") { Mode = BindingMode.TwoWay });
        SetResource(grid, TemplatedControl.BorderBrushProperty, "BorderDefaultBrush");

        grid.Columns.Add(new DataGridTextColumn { Header = "Date", Binding = new Binding("Date") { StringFormat = "{0:MMM d yyyy}" }, Width = new DataGridLength(110) });
        grid.Columns.Add(new DataGridTextColumn { Header = "Account", Binding = new Binding("AccountName"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridTextColumn { Header = "Payee", Binding = new Binding("PayeeName"), Width = new DataGridLength(150) });
        // Amount, Variance and Confidence use template cells from their own builders. Each one
        // names a SortMemberPath so header sorting still works on the underlying row values.
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Amount",
            Width = new DataGridLength(100),
            SortMemberPath = "Amount",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildDepositAmountCell())
        });
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Variance",
            Width = new DataGridLength(90),
            SortMemberPath = "Variance",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildDepositVarianceCell())
        });
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Confidence",
            Width = new DataGridLength(90),
            SortMemberPath = "Confidence",
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildDepositConfidenceCell())
        });

        return grid;
    }

    private static Border CreateCard(Thickness margin)
    {
        // A shared card shell. The caller supplies the margin and must set Child and, when the
        // card is inside a grid, its column.
        var card = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            Margin = margin,
            BorderThickness = new Thickness(1)
        };
        SetResource(card, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        SetResource(card, Border.BorderBrushProperty, "BorderDefaultBrush");
        return card;
    }

    /// <summary>
    /// Works like CreateCard, but the border brush and thickness are chosen by the caller. It also
    /// puts a label above a value bound to path, formatted as currency.
    /// </summary>
    private static Border CreateSummaryCard(string label, string path, string valueBrush, Thickness margin, string borderBrush, double borderThickness)
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16),
            Margin = margin,
            BorderThickness = new Thickness(borderThickness)
        };
        SetResource(card, Border.BackgroundProperty, "BackgroundSecondaryBrush");
        SetResource(card, Border.BorderBrushProperty, borderBrush);

        var panel = new StackPanel { Spacing = 4 };
        panel.Children.Add(CreateText(label, 11, null, "TextSecondaryBrush"));
        var value = CreateText(null, 18, FontWeight.Bold, valueBrush);
        value.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = "{0:C}" });
        panel.Children.Add(value);
        card.Child = panel;

        return card;
    }

    private static Border CreateBadge(string text, string backgroundBrush, Binding visibility, Thickness padding, double fontSize)
    {
        // The caller builds the visibility binding, so the badge shows only while that binding
        // yields true. The text is always SemiBold in the primary text brush.
        var badge = new Border { CornerRadius = new CornerRadius(4), Padding = padding };
        SetResource(badge, Border.BackgroundProperty, backgroundBrush);
        badge.Bind(Visual.IsVisibleProperty, visibility);
        badge.Child = CreateText(text, fontSize, FontWeight.SemiBold, "TextPrimaryBrush");
        return badge;
    }

    private static Button CreateCommandButton(string content, string commandPath)
    {
        // The command is bound by path rather than set directly, so it resolves against whatever
        // DataContext the button inherits.
        var button = new Button { Content = content };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    private static TextBlock CreateText(string? text, double fontSize, FontWeight? fontWeight, string foregroundBrush)
    {
        // A null text leaves Text unset so a later Bind call can own it. A null weight keeps the
        // inherited font weight.
        var block = new TextBlock { FontSize = fontSize };
        if (text != null)
        {
            block.Text = text;
        }
        if (fontWeight.HasValue)
        {
            block.FontWeight = fontWeight.Value;
        }
        SetResource(block, TextBlock.ForegroundProperty, foregroundBrush);
        return block;
    }

    private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // DynamicResourceExtension looks the key up in the resource tree and keeps the property
        // updated if that resource later changes, such as on a theme switch.
        target.Bind(property, new DynamicResourceExtension(key));
    }
}
