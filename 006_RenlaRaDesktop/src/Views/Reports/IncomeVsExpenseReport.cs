/*
 * Builds the code-only layout for one expandable category row of the income-versus-expense report
 * and handles clicks on it. The row has a clickable header showing a chevron, name, currency
 * amount and count. Under the header sits a transaction list that is shown only while the bound
 * item's IsExpanded is true. The header's Tag carries its DataContext so that OnCategoryRowPressed
 * can recover the row. That handler then loads the matching transactions through the
 * IReportsRepository resolved from the Ioc container, and opens them in a TransactionsDetailWindow
 * or reports an empty or failed load to the enclosing window.
 */
using System;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.DependencyInjection;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Converters;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Reports;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;

namespace RenlaRa.Desktop.Views.Reports;

public partial class IncomeVsExpenseReport : UserControl
{
    private Control BuildCategoryRow()
    {
        var panel = new StackPanel();

        // A transparent brush, unlike no background, makes the whole header area hit-testable, so
        // presses between the text blocks still reach the handler.
        var header = new Border
        {
            Padding = new Thickness(6, 4, 6, 4),
            Margin = new Thickness(56, 0, 0, 0),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = new ImmutableSolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        // An empty-path Binding copies the DataContext into Tag, which is how the press handler
        // finds the row item without a closure.
        header.Bind(Control.TagProperty, new Binding());
        // Direct plus Bubble lets presses on the header itself and presses bubbling up from its
        // icons and text blocks both trigger the handler.
        header.AddHandler(InputElement.PointerPressedEvent, OnCategoryRowPressed,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);
        header.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderSubtleBrush"));
        panel.Children.Add(header);

        // The chevron column sizes to its content, the name takes the leftover width, and the
        // amount and count get fixed widths of 110 and 70.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,110,70") };
        header.Child = grid;

        // Both chevrons share one cell, and the opposite IsExpanded bindings make exactly one of
        // them visible at a time.
        var chevron = new Panel { VerticalAlignment = VerticalAlignment.Center, Width = 16 };
        Grid.SetColumn(chevron, 0);

        var expandedIcon = new SymbolIcon { Symbol = Symbol.ChevronDown, FontSize = 11 };
        expandedIcon.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        expandedIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        chevron.Children.Add(expandedIcon);

        var collapsedIcon = new SymbolIcon { Symbol = Symbol.ChevronRight, FontSize = 11 };
        collapsedIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsExpanded"));
        collapsedIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        chevron.Children.Add(collapsedIcon);

        grid.Children.Add(chevron);

        var name = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0),
        };
        Grid.SetColumn(name, 1);
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        name.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(name);

        var amount = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        Grid.SetColumn(amount, 2);
        // The "C" format renders the amount as currency in the current culture.
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "C" });
        amount.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        amount.Bind(TextBlock.ForegroundProperty,
            new Binding("IsPositive") { Converter = BoolToColorConverter.PositiveNegative });
        grid.Children.Add(amount);

        var count = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
        };
        Grid.SetColumn(count, 3);
        count.Bind(TextBlock.TextProperty, new Binding("Count"));
        count.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        grid.Children.Add(count);

        // Stretching each ContentPresenter makes every transaction row fill the full width, and
        // the template builds a fresh row per item.
        var transactions = new ItemsControl
        {
            ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
            {
                Setters = { new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch) },
            },
            ItemTemplate = new FuncDataTemplate<TransactionRowViewModel>((_, _) => BuildTransactionRow()),
        };
        transactions.Bind(ItemsControl.ItemsSourceProperty, new Binding("Transactions"));
        transactions.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        panel.Children.Add(transactions);

        return panel;
    }

    private async void OnCategoryRowPressed(object? sender, PointerPressedEventArgs e)
    {
        // Any item that is not an IncomeExpenseRowViewModel, or any Type other than the two
        // literals, makes the press do nothing.
        if ((sender as Control)?.Tag is not IncomeExpenseRowViewModel row) return;
        if (row.Type is not ("Income" or "Expense")) return;
        // Month is expected as year-dash-month, and appending "-01" turns it into the first day of
        // that month. A value that does not parse after that makes the handler return silently.
        if (!DateOnly.TryParse(row.Month + "-01", out var month)) return;

        try
        {
            var repo = Ioc.Default.GetRequiredService<IReportsRepository>();
            var txns = await repo.GetTransactionsForIncomeExpenseCellAsync(row.Type, month);
            // An empty result is shown as a message instead of opening an empty detail window.
            if (txns.Count == 0)
            {
                // When no ancestor Window is found, the null-conditional call means nothing is
                // shown.
                this.FindAncestorOfType<Window>()
                    ?.ShowErrorMessage(
                        $"No {row.Type} transactions found for {row.Month}",
                        $"Empty {row.Type} cell");
                return;
            }
            var detailWindow = new TransactionsDetailWindow($"{row.Type} — {row.Month}", txns);
            detailWindow.Open();
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"Failed to open {row.Type} transactions drill-down: {ex}");
            this.FindAncestorOfType<Window>()
                ?.ShowErrorMessage(
                    "Failed to open details",
                    $"Could not load {row.Type} transactions for {row.Month}.\n\n{ex.Message}");
        }
    }
}
