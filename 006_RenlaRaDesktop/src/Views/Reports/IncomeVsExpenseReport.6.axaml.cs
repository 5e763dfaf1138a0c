/*
 * Builds, in code, the view for one income or expense section of the Income vs Expenses report.
 * The view is a clickable header row with a chevron, name, total and share, and a category list
 * that shows only while the section is expanded. BuildSectionRow binds the header's Tag to the
 * row's data context. OnSectionRowPressed reads that Tag back to open the matching filtered
 * account list and write an audit entry.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Application;
using RenlaRa.Application.Reports.Queries;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Navigation;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Reports;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;

namespace RenlaRa.Desktop.Views.Reports;

public partial class IncomeVsExpenseReport : UserControl
{
#pragma warning disable CA1416
    /// <summary>
    /// Handles presses on the header Border; the section comes from the Tag that BuildSectionRow
    /// binds to the row's data context.
    /// </summary>
    private void OnSectionRowPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only left-button presses navigate; other buttons fall through and do nothing.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        if ((sender as Control)?.Tag is not IncomeExpenseSectionRowViewModel section) return;
        // A section with a null AccountId neither navigates nor logs.
        if (section.AccountId is not { } id) return;

        // Role "Income" picks the income accounts view and title; any other value, including null,
        // picks the expense accounts view. The `with` expression narrows the account query to this
        // one id.
        App.AppHost.NavigateToFilteredList<GetAccountsQuery, AccountSummaryResult>(
            new AccountingSubTab(
                section.AccountRole == "Income" ? AccountingViewFactory.AccountingAccounts : AccountingViewFactory.ExpenseAccounts,
                section.AccountRole == "Income" ? "Income Accounts" : "Expense Accounts"),
            section.AccountRole == "Income" ? "Income Accounts" : "Expense Accounts",
            q => q with { AccountId = id });

        // The logging task is discarded rather than awaited, so the handler returns without
        // waiting for the audit write.
        _ = App.AppHost.GetRequired<IAuditLogger>().LogAsync(
            category: AuditCategories.Ui,
            eventType: "report.drill_in",
            outcome: AuditOutcomes.Success,
            resource: new AuditResource(AuditEntityTypes.Report, "IncomeVsExpense", section.Name),
            action: $"Opened {section.Name} from Income vs Expenses");
    }
#pragma warning restore CA1416

    /// <summary>
    /// Expects its data context to be an IncomeExpenseSectionRowViewModel, which the bindings below
    /// read by property name.
    /// </summary>
    private Control BuildSectionRow()
    {
        var root = new StackPanel();

        // The transparent background makes the whole padded area hit-testable, so presses anywhere
        // in the header reach the handler. The empty Binding on Tag carries the data context
        // itself.
        var header = new Border
        {
            Padding = new Thickness(8, 6, 8, 6),
            Margin = new Thickness(28, 0, 0, 0),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0, 0, 0, 1),
            [!Control.TagProperty] = new Binding(),
        };
        header.PointerPressed += OnSectionRowPressed;
        // Resource observables keep the brush in step with theme changes, unlike a one-time
        // lookup.
        header.Bind(Border.BorderBrushProperty, header.GetResourceObservable("BorderSubtleBrush"));

        // Chevron sizes to content, name takes the remaining width, and total (110) and share (70)
        // have fixed widths so the numbers line up across rows.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,110,70") };

        // Two icons share one slot; IsExpanded and its negation keep exactly one of them visible.
        var expandedIcon = new SymbolIcon
        {
            Symbol = Symbol.ChevronDown,
            FontSize = 11,
            [!Visual.IsVisibleProperty] = new Binding("IsExpanded"),
        };
        expandedIcon.Bind(FAIconElement.ForegroundProperty, expandedIcon.GetResourceObservable("TextSecondaryBrush"));

        var collapsedIcon = new SymbolIcon
        {
            Symbol = Symbol.ChevronRight,
            FontSize = 11,
            [!Visual.IsVisibleProperty] = new Binding("!IsExpanded"),
        };
        collapsedIcon.Bind(FAIconElement.ForegroundProperty, collapsedIcon.GetResourceObservable("TextSecondaryBrush"));

        // The fixed width of 16 keeps the name column still when the visible chevron swaps.
        var chevron = new Panel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Width = 16,
            Children = { expandedIcon, collapsedIcon },
        };
        Grid.SetColumn(chevron, 0);
        grid.Children.Add(chevron);

        var nameText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0),
            [!TextBlock.TextProperty] = new Binding("Name"),
            [!TextBlock.ForegroundProperty] = new Binding("IsIncome") { Converter = BoolToColorConverter.PositiveNegative },
        };
        Grid.SetColumn(nameText, 1);
        grid.Children.Add(nameText);

        var totalText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
            [!TextBlock.TextProperty] = new Binding("Total") { StringFormat = "C" },
            [!TextBlock.ForegroundProperty] = new Binding("IsIncome") { Converter = BoolToColorConverter.PositiveNegative },
        };
        // A monospace font keeps digits the same width so totals align vertically.
        totalText.Bind(TextBlock.FontFamilyProperty, totalText.GetResourceObservable("MonospaceFont"));
        Grid.SetColumn(totalText, 2);
        grid.Children.Add(totalText);

        var shareText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
            [!TextBlock.TextProperty] = new Binding("PercentText"),
        };
        shareText.Bind(TextBlock.ForegroundProperty, shareText.GetResourceObservable("TextSecondaryBrush"));
        Grid.SetColumn(shareText, 3);
        grid.Children.Add(shareText);

        header.Child = grid;
        root.Children.Add(header);

        // The category list shows only while IsExpanded is true. Its container theme stretches
        // each presenter to full width, and each category gets a fresh row from BuildCategoryRow.
        var categories = new ItemsControl
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding("Categories"),
            [!Visual.IsVisibleProperty] = new Binding("IsExpanded"),
            ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
            {
                Setters = { new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch) },
            },
            ItemTemplate = new FuncDataTemplate<IncomeExpenseCategoryRowViewModel>((_, _) => BuildCategoryRow()),
        };
        root.Children.Add(categories);

        return root;
    }
}
