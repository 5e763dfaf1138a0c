/*
 * Builds the Schedule C report view in code: a filter bar sits above a content grid that stacks a
 * loading indicator, the scrollable report "paper" and a category mapping overlay in one cell.
 * Each changing value, visibility flag and command is a binding path that resolves against the
 * DataContext that the child controls inherit from the root instance. Populate must run with the
 * root instance so it can set that instance's Content and wire the two section headers to its
 * OnPartIHeaderPressed and OnPartIIHeaderPressed handlers. Theme colours go through BindResource,
 * so they follow resource changes rather than being fixed at build time.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.Views.Reports.Components;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using FluentSymbol = FluentIcons.Common.Symbol;
using FluentSymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;
using ProgressRing = FluentAvalonia.UI.Controls.ProgressRing;

namespace RenlaRa.Desktop.Views.Reports
{
    public partial class ScheduleCReport : UserControl
    {
        private static void Populate(IServiceProvider sp, ScheduleCReport rootInstance)
        {
            // Row 0 is Auto, so the filter bar takes only the height it needs. Row 1 is
            // star-sized, so the content grid gets all the remaining height.
            var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
            // Everything below hangs off this grid. It becomes the control's content before any
            // child is added.
            rootInstance.Content = layout;

            var filterBar = new ReportFilterBar();
            Grid.SetRow(filterBar, 0);
            layout.Children.Add(filterBar);

            // This grid declares no rows or columns, so the loading border, the paper and the
            // dialog overlay all share one cell and are layered in the order they are added. The
            // overlay is added last, so it draws above the paper. The filter bar is in row 0,
            // outside this grid, so the overlay never covers it.
            var content = new Grid();
            Grid.SetRow(content, 1);
            layout.Children.Add(content);

            // Loading indicator
            var loadingBorder = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The loading block is shown only while IsLoading is true. The paper's visibility is
            // bound to the negation of the same flag, so exactly one of the two is visible at any
            // time.
            loadingBorder.Bind(IsVisibleProperty, new Binding("IsLoading"));
            content.Children.Add(loadingBorder);

            var loadingPanel = new StackPanel { Spacing = 16, HorizontalAlignment = HorizontalAlignment.Center };
            loadingBorder.Child = loadingPanel;
            loadingPanel.Children.Add(new ProgressRing { IsIndeterminate = true, Width = 48, Height = 48 });
            var loadingText = new TextBlock { Text = "Loading report..." };
            // Foreground comes from the "TextSecondaryBrush" resource rather than a fixed colour,
            // so it tracks the active theme.
            BindResource(loadingText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            loadingPanel.Children.Add(loadingText);

            // Report paper
            var paperBackground = new Border();
            paperBackground.Classes.Add("report-paper-bg");
            // The "!" prefix makes Avalonia negate the bound boolean. The paper appears once
            // loading ends and hides again whenever IsLoading turns back on.
            paperBackground.Bind(IsVisibleProperty, new Binding("!IsLoading"));
            content.Children.Add(paperBackground);

            // Only vertical scrolling is automatic. The paper's width is governed by its MaxWidth,
            // not by a horizontal scrollbar.
            var paperScroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            paperBackground.Child = paperScroll;

            // MaxWidth 950 stops the paper from stretching across wide windows. Its look comes
            // from the "report-paper" style class.
            var paper = new Border { MaxWidth = 950 };
            paper.Classes.Add("report-paper");
            paperScroll.Content = paper;

            // Every report section is stacked in this panel in order: title, toolbar, warning
            // banner, Part I, Part II, other expenses, net profit, then transaction details.
            var report = new StackPanel();
            paper.Child = report;

            // Title block
            var titleBlock = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 20)
            };
            report.Children.Add(titleBlock);
            // Each title line is a TextBlock whose text is bound to one view model property and
            // styled by one class, both supplied through CreateBoundText.
            titleBlock.Children.Add(CreateBoundText("ReportTitle", "report-paper-title"));
            titleBlock.Children.Add(CreateBoundText("BusinessName", "report-paper-business"));
            titleBlock.Children.Add(CreateBoundText("ReportPeriod", "report-paper-subtitle"));

            // Toolbar
            var toolbar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 16,
                Margin = new Thickness(0, 0, 0, 8)
            };
            report.Children.Add(toolbar);

            var taxYearPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            toolbar.Children.Add(taxYearPanel);

            var taxYearLabel = new TextBlock { Text = "Tax Year:", VerticalAlignment = VerticalAlignment.Center };
            BindResource(taxYearLabel, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            taxYearPanel.Children.Add(taxYearLabel);

            var taxYearCombo = new ComboBox
            {
                Width = 100,
                ItemTemplate = new FuncDataTemplate<TaxYearItem>((_, _) => CreateTaxYearItemTemplate())
            };
            taxYearCombo.Bind(ItemsControl.ItemsSourceProperty, new Binding("AvailableTaxYears"));
            // Avalonia registers SelectedItem as two-way by default, so picking a year in the
            // combo writes back to SelectedTaxYear as well as reading it.
            taxYearCombo.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedTaxYear"));
            taxYearPanel.Children.Add(taxYearCombo);

            var mappingButton = new Button
            {
                Padding = new Thickness(12, 6, 12, 6),
                Background = Brushes.Transparent
            };
            // The button has no Click handler. Its only action is OpenMappingDialogCommand, and
            // that command sets whether the button is enabled.
            mappingButton.Bind(Button.CommandProperty, new Binding("OpenMappingDialogCommand"));
            toolbar.Children.Add(mappingButton);

            var mappingButtonContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            mappingButton.Content = mappingButtonContent;
            mappingButtonContent.Children.Add(new FluentSymbolIcon { Symbol = FluentSymbol.Settings, FontSize = 14 });
            mappingButtonContent.Children.Add(new TextBlock { Text = "Category Mappings" });

            var mappingBadge = new Border
            {
                CornerRadius = new CornerRadius(10, 10, 10, 10),
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(4, 0, 0, 0)
            };
            // The badge's visibility and its text (set just below) are both driven by
            // UnmappedCategoryCount, with no converter in between.
            mappingBadge.Bind(IsVisibleProperty, new Binding("UnmappedCategoryCount"));
            BindResource(mappingBadge, Border.BackgroundProperty, "SemanticWarningBrush");
            mappingButtonContent.Children.Add(mappingBadge);

            var mappingBadgeText = new TextBlock { FontSize = 11 };
            mappingBadgeText.Bind(TextBlock.TextProperty, new Binding("UnmappedCategoryCount"));
            BindResource(mappingBadgeText, TextBlock.ForegroundProperty, "TextOnAccentBrush");
            mappingBadge.Child = mappingBadgeText;

            // Unmapped transactions warning
            var warningBanner = new Border
            {
                BorderThickness = new Thickness(1, 1, 1, 1),
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Padding = new Thickness(12, 12, 12, 12)
            };
            // The banner is shown only when HasUnmappedTransactions is true. It sits inside the
            // report stack, so it scrolls with the paper.
            warningBanner.Bind(IsVisibleProperty, new Binding("HasUnmappedTransactions"));
            BindResource(warningBanner, Border.BackgroundProperty, "SemanticWarningMutedBrush");
            BindResource(warningBanner, Border.BorderBrushProperty, "SemanticWarningBrush");
            report.Children.Add(warningBanner);

            // Three columns: the Auto icon on the left, star-sized text in the middle that takes
            // the leftover width and wraps, and the Auto Review button on the right.
            var warningGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            warningBanner.Child = warningGrid;

            var warningIcon = new FluentSymbolIcon
            {
                Symbol = FluentSymbol.Warning,
                FontSize = 18,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(warningIcon, 0);
            BindResource(warningIcon, FAIconElement.ForegroundProperty, "SemanticWarningBrush");
            warningGrid.Children.Add(warningIcon);

            var warningTextPanel = new StackPanel();
            Grid.SetColumn(warningTextPanel, 1);
            warningGrid.Children.Add(warningTextPanel);

            var warningTitle = new TextBlock
            {
                Text = "Review Required",
                FontWeight = FontWeight.SemiBold,
                FontSize = 13
            };
            BindResource(warningTitle, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            warningTextPanel.Children.Add(warningTitle);

            var warningText = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            BindResource(warningText, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            // The sentence is built from inline runs. The bound runs supply the count and the
            // total, and the fixed runs supply the wording around them, so only the numbers change
            // when the view model updates.
            var unmappedCountRun = new Run();
            unmappedCountRun.Bind(Run.TextProperty, new Binding("UnmappedTransactionCount"));
            warningText.Inlines!.Add(unmappedCountRun);
            // Adding a plain string to Inlines adds it as a run of literal text.
            warningText.Inlines.Add(" ");
            warningText.Inlines.Add(new Run { Text = " business transactions (" });
            warningText.Inlines.Add(" ");
            var unmappedTotalRun = new Run();
            // StringFormat "C" formats the total as currency in the current culture. For example,
            // 1234.5 shows as $1,234.50 under en-US.
            unmappedTotalRun.Bind(Run.TextProperty, new Binding("UnmappedTransactionTotal") { StringFormat = "C" });
            warningText.Inlines.Add(unmappedTotalRun);
            warningText.Inlines.Add(" ");
            warningText.Inlines.Add(new Run { Text = ") are not mapped to Schedule C lines." });
            warningTextPanel.Children.Add(warningText);

            var unmappedGroups = new ItemsControl
            {
                Margin = new Thickness(0, 4, 0, 0),
                ItemTemplate = new FuncDataTemplate<UnmappedTransactionGroupViewModel>((_, _) => CreateUnmappedGroupTemplate())
            };
            unmappedGroups.Bind(ItemsControl.ItemsSourceProperty, new Binding("UnmappedTransactionGroups"));
            warningTextPanel.Children.Add(unmappedGroups);

            var reviewButton = new Button
            {
                Content = "Review",
                Padding = new Thickness(12, 6, 12, 6),
                VerticalAlignment = VerticalAlignment.Top
            };
            // VerticalAlignment Top keeps the Review button level with the banner title when the
            // group list makes the middle column taller.
            Grid.SetColumn(reviewButton, 2);
            reviewButton.Bind(Button.CommandProperty, new Binding("ReviewUnmappedCommand"));
            warningGrid.Children.Add(reviewButton);

            // Part I — Income
            var incomeSection = new StackPanel { Spacing = 0 };
            report.Children.Add(incomeSection);
            // The header's chevrons read IsPartIExpanded, and presses on the header go to the
            // instance's OnPartIHeaderPressed handler. The lines below use the same flag, so one
            // value controls both the chevron and whether the lines are visible.
            incomeSection.Children.Add(CreateSectionHeader("PART I — INCOME", "IsPartIExpanded", rootInstance.OnPartIHeaderPressed));

            var incomeLines = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<ScheduleCLineItemViewModel>((_, _) => CreateIncomeLineTemplate())
            };
            incomeLines.Bind(ItemsControl.ItemsSourceProperty, new Binding("IncomeLines"));
            // Collapsing hides only the line items. The header stays visible so the section can be
            // expanded again.
            incomeLines.Bind(IsVisibleProperty, new Binding("IsPartIExpanded"));
            incomeSection.Children.Add(incomeLines);

            // Part II — Expenses
            var expenseSection = new StackPanel { Spacing = 0 };
            report.Children.Add(expenseSection);
            expenseSection.Children.Add(CreateSectionHeader("PART II — EXPENSES", "IsPartIIExpanded", rootInstance.OnPartIIHeaderPressed));

            var expenseLines = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<ScheduleCLineItemViewModel>((_, _) => CreateExpenseLineTemplate())
            };
            expenseLines.Bind(ItemsControl.ItemsSourceProperty, new Binding("ExpenseLines"));
            expenseLines.Bind(IsVisibleProperty, new Binding("IsPartIIExpanded"));
            expenseSection.Children.Add(expenseLines);

            // Other expenses
            var otherExpenseSection = new StackPanel { Spacing = 0 };
            // The whole block, including its title and column headings, is hidden unless
            // HasOtherExpenses is true, so an empty list shows no bare heading.
            otherExpenseSection.Bind(IsVisibleProperty, new Binding("HasOtherExpenses"));
            report.Children.Add(otherExpenseSection);

            var otherExpenseTitle = new TextBlock { Text = "LINE 30: OTHER EXPENSES (PART V, LINE 48)" };
            otherExpenseTitle.Classes.Add("report-section-header");
            otherExpenseSection.Children.Add(otherExpenseTitle);

            var otherExpenseColumns = new Border
            {
                Padding = new Thickness(12, 8, 12, 8),
                CornerRadius = new CornerRadius(4, 4, 0, 0)
            };
            // The top corners are rounded and the bottom corners are square, so this heading strip
            // joins the rows listed beneath it.
            BindResource(otherExpenseColumns, Border.BackgroundProperty, "BackgroundTertiaryBrush");
            otherExpenseSection.Children.Add(otherExpenseColumns);

            // The description takes the leftover width and the amount column is fixed at 150. That
            // matches the amount column of the net profit row below, so the amounts line up
            // vertically.
            var otherExpenseColumnGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,150") };
            otherExpenseColumns.Child = otherExpenseColumnGrid;

            var descriptionHeader = new TextBlock { Text = "Description" };
            descriptionHeader.Classes.Add("report-column-header");
            otherExpenseColumnGrid.Children.Add(descriptionHeader);

            // Right alignment makes the heading sit over the right-aligned figures in the fixed
            // 150-wide column.
            var amountHeader = new TextBlock { Text = "Amount", TextAlignment = TextAlignment.Right };
            Grid.SetColumn(amountHeader, 1);
            amountHeader.Classes.Add("report-column-header");
            otherExpenseColumnGrid.Children.Add(amountHeader);

            var otherExpenses = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<OtherExpenseItemViewModel>((_, _) => CreateOtherExpenseTemplate())
            };
            otherExpenses.Bind(ItemsControl.ItemsSourceProperty, new Binding("OtherExpenses"));
            otherExpenseSection.Children.Add(otherExpenses);

            // Net profit
            var grandTotal = new Border { Padding = new Thickness(12, 12, 12, 12) };
            grandTotal.Classes.Add("report-grandtotal-row");
            report.Children.Add(grandTotal);

            // The columns are 50 for the line number, star-sized for the labels and 150 for the
            // amount, the same amount width used by the other-expenses grid.
            var grandTotalGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("50,*,150") };
            grandTotal.Child = grandTotalGrid;

            // The line number here is fixed text rather than bound. It is set in the
            // "MonospaceFont" resource so its digits align with the numbers on other lines.
            var lineNumber = new TextBlock { Text = "32.", FontWeight = FontWeight.Bold };
            Grid.SetColumn(lineNumber, 0);
            BindResource(lineNumber, TextBlock.FontFamilyProperty, "MonospaceFont");
            BindResource(lineNumber, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            grandTotalGrid.Children.Add(lineNumber);

            var netProfitLabels = new StackPanel();
            Grid.SetColumn(netProfitLabels, 1);
            grandTotalGrid.Children.Add(netProfitLabels);

            var netProfitTitle = new TextBlock
            {
                Text = "NET PROFIT (Line 7 minus Line 31)",
                FontWeight = FontWeight.Bold,
                FontSize = 14
            };
            BindResource(netProfitTitle, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            netProfitLabels.Children.Add(netProfitTitle);

            var netProfitHint = new TextBlock { Text = "This is your taxable self-employment income", FontSize = 11 };
            BindResource(netProfitHint, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            netProfitLabels.Children.Add(netProfitHint);

            // The amount carries the "report-amount" class. Its colour is set by the separate
            // foreground binding below, not by the class alone.
            var netProfitAmount = new TextBlock { FontWeight = FontWeight.Bold, FontSize = 16 };
            Grid.SetColumn(netProfitAmount, 2);
            // NetProfit is bound twice: here for the text, with currency formatting, and again
            // below for the colour. A single change in the view model updates both.
            netProfitAmount.Bind(TextBlock.TextProperty, new Binding("NetProfit") { StringFormat = "C" });
            netProfitAmount.Classes.Add("report-amount");
            // The brush converter is looked up once at build time from application resources. If
            // Avalonia.Application.Current is null or the key is absent, the cast yields null and the value
            // is bound without conversion.
            netProfitAmount.Bind(TextBlock.ForegroundProperty, new Binding("NetProfit")
            {
                Converter = Avalonia.Application.Current?.FindResource("AmountToBrushConverter") as IValueConverter
            });
            grandTotalGrid.Children.Add(netProfitAmount);

            // Transaction details
            var details = new Border
            {
                BorderThickness = new Thickness(0, 2, 0, 0),
                Padding = new Thickness(16, 16, 16, 16),
                Margin = new Thickness(0, 8, 0, 0)
            };
            // The details panel is shown only while IsTransactionDetailsVisible is true. It is the
            // last item in the report stack, so it appears below the net profit row and scrolls
            // with the paper.
            details.Bind(IsVisibleProperty, new Binding("IsTransactionDetailsVisible"));
            BindResource(details, Border.BackgroundProperty, "BackgroundSecondaryBrush");
            BindResource(details, Border.BorderBrushProperty, "AccentPrimaryBrush");
            report.Children.Add(details);

            // Row 0 holds the title and close button. Row 1 holds the detail panel for the
            // selected line.
            var detailsGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
            details.Child = detailsGrid;

            var detailsHeader = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 8)
            };
            Grid.SetRow(detailsHeader, 0);
            detailsGrid.Children.Add(detailsHeader);

            var detailsTitle = new TextBlock
            {
                Text = "Transaction Details",
                FontSize = 15,
                FontWeight = FontWeight.SemiBold
            };
            BindResource(detailsTitle, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            detailsHeader.Children.Add(detailsTitle);

            var closeDetailsButton = new Button
            {
                Background = Brushes.Transparent,
                Padding = new Thickness(6, 6, 6, 6),
                Content = new FluentSymbolIcon { Symbol = FluentSymbol.Dismiss, FontSize = 16 }
            };
            Grid.SetColumn(closeDetailsButton, 1);
            // Closing only invokes CloseTransactionDetailsCommand. Hiding the panel depends on
            // that command clearing IsTransactionDetailsVisible.
            closeDetailsButton.Bind(Button.CommandProperty, new Binding("CloseTransactionDetailsCommand"));
            detailsHeader.Children.Add(closeDetailsButton);

            var lineDetail = new LineDetailPanel();
            Grid.SetRow(lineDetail, 1);
            // Binding the panel's DataContext to SelectedLineDetail makes every binding inside
            // LineDetailPanel resolve against the selected line's detail rather than the report
            // view model. While that property is null, those inner bindings have nothing to read.
            lineDetail.Bind(DataContextProperty, new Binding("SelectedLineDetail"));
            detailsGrid.Children.Add(lineDetail);

            // Category mapping dialog
            var dialogOverlay = new Border();
            // The overlay fills the shared content cell. It is the last child added, so while
            // IsMappingDialogOpen is true it is drawn over the loading indicator and the paper,
            // dimmed by "DialogOverlayBrush".
            dialogOverlay.Bind(IsVisibleProperty, new Binding("IsMappingDialogOpen"));
            BindResource(dialogOverlay, Border.BackgroundProperty, "DialogOverlayBrush");
            content.Children.Add(dialogOverlay);

            // The dialog has a fixed width of 700 and is capped at 800 tall. Its 40 margin keeps
            // it clear of the overlay edges, and it is centred in both directions.
            var dialog = new Border
            {
                CornerRadius = new CornerRadius(8, 8, 8, 8),
                Width = 700,
                MaxHeight = 800,
                Margin = new Thickness(40, 40, 40, 40),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            BindResource(dialog, Border.BackgroundProperty, "BackgroundPrimaryBrush");
            dialogOverlay.Child = dialog;

            // The rows are header, scrolling body and buttons. Only the middle star-sized row
            // scrolls, so the title and the Cancel and Save buttons stay in view when the mapping
            // list is taller than the dialog's MaxHeight allows.
            var dialogGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                Margin = new Thickness(24, 24, 24, 24)
            };
            dialog.Child = dialogGrid;

            var dialogHeader = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 16)
            };
            Grid.SetRow(dialogHeader, 0);
            dialogGrid.Children.Add(dialogHeader);

            var dialogTitle = new TextBlock
            {
                Text = "Schedule C Category Mapping",
                FontSize = 18,
                FontWeight = FontWeight.SemiBold
            };
            BindResource(dialogTitle, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            dialogHeader.Children.Add(dialogTitle);

            var closeDialogButton = new Button
            {
                Background = Brushes.Transparent,
                Padding = new Thickness(8, 8, 8, 8),
                Content = new FluentSymbolIcon { Symbol = FluentSymbol.Dismiss, FontSize = 16 }
            };
            Grid.SetColumn(closeDialogButton, 1);
            // The close icon and the Cancel button both run CloseMappingDialogCommand, so they act
            // the same way.
            closeDialogButton.Bind(Button.CommandProperty, new Binding("CloseMappingDialogCommand"));
            dialogHeader.Children.Add(closeDialogButton);

            var dialogScroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Grid.SetRow(dialogScroll, 1);
            dialogGrid.Children.Add(dialogScroll);

            var dialogBody = new StackPanel { Spacing = 16 };
            dialogScroll.Content = dialogBody;

            var dialogIntro = new TextBlock
            {
                Text = "Map your categories to IRS Schedule C expense lines:",
                TextWrapping = TextWrapping.Wrap
            };
            BindResource(dialogIntro, TextBlock.ForegroundProperty, "TextSecondaryBrush");
            dialogBody.Children.Add(dialogIntro);

            var unmappedCategories = new Border
            {
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Padding = new Thickness(12, 12, 12, 12)
            };
            // The notice is bound to the same UnmappedCategoryCount as the toolbar badge, so the
            // two always show the same number.
            unmappedCategories.Bind(IsVisibleProperty, new Binding("UnmappedCategoryCount"));
            BindResource(unmappedCategories, Border.BackgroundProperty, "SemanticWarningMutedBrush");
            dialogBody.Children.Add(unmappedCategories);

            var unmappedCategoriesGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            unmappedCategories.Child = unmappedCategoriesGrid;

            var unmappedCategoriesText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            BindResource(unmappedCategoriesText, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            var unmappedCategoryCountRun = new Run();
            unmappedCategoryCountRun.Bind(Run.TextProperty, new Binding("UnmappedCategoryCount"));
            // The same run pattern as the warning banner is used: a bound count followed by fixed
            // wording.
            unmappedCategoriesText.Inlines!.Add(unmappedCategoryCountRun);
            unmappedCategoriesText.Inlines.Add(" ");
            unmappedCategoriesText.Inlines.Add(new Run { Text = " business categories are not mapped" });
            unmappedCategoriesGrid.Children.Add(unmappedCategoriesText);

            var autoSuggestButton = new Button
            {
                Content = "Auto-Suggest",
                Padding = new Thickness(12, 6, 12, 6)
            };
            Grid.SetColumn(autoSuggestButton, 1);
            // Auto-Suggest only invokes AutoSuggestMappingsCommand. Any suggested values reach the
            // rows below only through the CategoryMappings items it affects.
            autoSuggestButton.Bind(Button.CommandProperty, new Binding("AutoSuggestMappingsCommand"));
            unmappedCategoriesGrid.Children.Add(autoSuggestButton);

            var categoryMappings = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<CategoryMappingViewModel>((_, _) => CreateCategoryMappingTemplate())
            };
            // Each CategoryMappingViewModel becomes one row built by
            // CreateCategoryMappingTemplate, inside the scrolling body.
            categoryMappings.Bind(ItemsControl.ItemsSourceProperty, new Binding("CategoryMappings"));
            dialogBody.Children.Add(categoryMappings);

            var dialogButtons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 8,
                Margin = new Thickness(0, 16, 0, 0)
            };
            Grid.SetRow(dialogButtons, 2);
            dialogGrid.Children.Add(dialogButtons);

            var cancelButton = new Button
            {
                Content = "Cancel",
                Padding = new Thickness(16, 8, 16, 8)
            };
            cancelButton.Bind(Button.CommandProperty, new Binding("CloseMappingDialogCommand"));
            dialogButtons.Children.Add(cancelButton);

            var saveButton = new Button
            {
                Content = "Save Mappings",
                Padding = new Thickness(16, 8, 16, 8)
            };
            // Save goes through SaveMappingsCommand. The "accent" class marks it as the primary
            // action, next to Cancel.
            saveButton.Bind(Button.CommandProperty, new Binding("SaveMappingsCommand"));
            saveButton.Classes.Add("accent");
            dialogButtons.Children.Add(saveButton);
        }

        /// <summary>
        /// Returns a TextBlock whose Text is bound to the given path on the inherited DataContext
        /// and which carries one style class. The title block uses it for its three lines.
        /// </summary>
        private static TextBlock CreateBoundText(string path, string styleClass)
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding(path));
            text.Classes.Add(styleClass);
            return text;
        }

        /// <summary>
        /// Builds a clickable header that shows a down chevron when the flag at expandedPath is
        /// true and a right chevron when it is false. The header only reports presses to onPressed;
        /// any toggling of the flag is left to that handler.
        /// </summary>
        private static Border CreateSectionHeader(string title, string expandedPath, EventHandler<PointerPressedEventArgs> onPressed)
        {
            var header = new Border
            {
                Padding = new Thickness(12, 8, 12, 8),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            BindResource(header, Border.BackgroundProperty, "BackgroundTertiaryBrush");
            BindResource(header, Border.BorderBrushProperty, "BorderSubtleBrush");
            // Listening on both Direct and Bubble means presses that start on the chevron or the
            // title bubble up to the header and still reach onPressed. The handler is not
            // registered for events that are already handled, so a child that marks the press
            // handled would stop it from firing.
            header.AddHandler(InputElement.PointerPressedEvent, onPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);

            var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            header.Child = headerGrid;

            // A plain Panel stacks both chevrons in the same spot. Because one is bound to the
            // flag and the other to its negation, only one shows at a time.
            var chevrons = new Panel
            {
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            headerGrid.Children.Add(chevrons);

            var expandedIcon = new FluentSymbolIcon { Symbol = FluentSymbol.ChevronDown, FontSize = 12 };
            BindResource(expandedIcon, FAIconElement.ForegroundProperty, "TextSecondaryBrush");
            expandedIcon.Bind(IsVisibleProperty, new Binding(expandedPath));
            chevrons.Children.Add(expandedIcon);

            var collapsedIcon = new FluentSymbolIcon { Symbol = FluentSymbol.ChevronRight, FontSize = 12 };
            BindResource(collapsedIcon, FAIconElement.ForegroundProperty, "TextSecondaryBrush");
            // Prefixing "!" builds a negated path. For example, "IsPartIExpanded" becomes
            // "!IsPartIExpanded", so this icon is visible exactly when the section is collapsed.
            collapsedIcon.Bind(IsVisibleProperty, new Binding("!" + expandedPath));
            chevrons.Children.Add(collapsedIcon);

            var titleText = new TextBlock { Text = title, Margin = new Thickness(0, 0, 0, 0) };
            Grid.SetColumn(titleText, 1);
            titleText.Classes.Add("report-section-header");
            headerGrid.Children.Add(titleText);

            return header;
        }

        /// <summary>
        /// Binds a property to the resource observable for the given key. The value is looked up
        /// from the control's place in the tree and pushed again whenever resources change, so
        /// colours and fonts update without rebuilding the view.
        /// </summary>
        private static void BindResource(Control control, AvaloniaProperty property, string key)
        {
            control.Bind(property, control.GetResourceObservable(key));
        }
    }
}
