/*
 * Builds, in code rather than markup, the template for one section of the income-versus-expense
 * report: a clickable header row with a chevron, name, total and percentage, followed by that
 * section's category rows. Every visible value comes from bindings on the section view model the
 * panel receives as DataContext, such as Name, Total, IsPositive, PercentageDisplay, IsExpanded
 * and Categories. Clicks on the header go to OnSectionRowPressed. The single IsExpanded flag
 * drives both which chevron shows and whether the category list is visible.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using RenlaRa.Application.Services;
using RenlaRa.Desktop.Services;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using FluentIcons.Avalonia.Fluent;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Features.BankReconciliations;
using RenlaRa.Application.Features.Reports;
using RenlaRa.Desktop.Services.Reports;
using RenlaRa.Desktop.ViewModels.Dialogs;
using RenlaRa.Desktop.Views.Dialogs;
using RenlaRa.Desktop.ViewModels.Reports;
using RenlaRa.Desktop.Converters;

namespace RenlaRa.Desktop.Views.Reports;

public partial class IncomeVsExpenseReport : UserControl
{
    /// <summary>
    /// Visibility assistant : la ligne expand (margin + icônes) n'apparaît
    /// que si la section a des enfants. Sinon les totaux s'aligneraient en
    /// dessous du mot "Total" au lieu de rester dans la dernière colonne.
    /// </summary>
    public static bool HasChildren(int count) => count > 0;

    private Control BuildSectionRow()
    {
        var panel = new StackPanel();

        var header = new Border
        {
            Padding = new Thickness(8, 6, 8, 6),
            Margin = new Thickness(28, 0, 0, 0),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // An empty Binding sets Tag to the current DataContext, so the press handler can get the
        // section view model from the header it was given.
        header.Bind(Control.TagProperty, new Binding());
        header.PointerPressed += OnSectionRowPressed;
        // Taking the brush from a resource observable rather than reading it once lets the border
        // follow theme changes.
        header.Bind(Border.BorderBrushProperty, header.GetResourceObservable("BorderSubtleBrush"));
        panel.Children.Add(header);

        // The last two columns have fixed widths of 110 and 70, so the total and percentage line
        // up vertically from one section row to the next.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,110,70")
        };
        header.Child = grid;

        // Its fixed width keeps the name at the same horizontal offset whichever chevron is
        // showing. The two icons overlap inside this single Panel.
        var chevronPanel = new Panel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Width = 16
        };
        Grid.SetColumn(chevronPanel, 0);
        grid.Children.Add(chevronPanel);

        var expandedIcon = new SymbolIcon
        {
            Symbol = Symbol.ChevronDown,
            FontSize = 11
        };
        // The down chevron binds to IsExpanded and the right chevron binds to its negation, so
        // exactly one of them is visible at a time.
        expandedIcon.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        expandedIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, expandedIcon.GetResourceObservable("TextSecondaryBrush"));
        chevronPanel.Children.Add(expandedIcon);

        var collapsedIcon = new SymbolIcon
        {
            Symbol = Symbol.ChevronRight,
            FontSize = 11
        };
        collapsedIcon.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded") { Converter = BoolConverters.Not });
        collapsedIcon.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, collapsedIcon.GetResourceObservable("TextSecondaryBrush"));
        chevronPanel.Children.Add(collapsedIcon);

        var nameText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        Grid.SetColumn(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        // The name and the total share the same IsPositive-to-colour converter, so the whole
        // header is coloured by the section's sign.
        nameText.Bind(TextBlock.ForegroundProperty, new Binding("IsPositive") { Converter = BoolToColorConverter.PositiveNegative });
        grid.Children.Add(nameText);

        var totalText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(totalText, 2);
        // "C" formats the total as currency for the current culture. For example, 1234.5 becomes
        // "$1,234.50" under en-US.
        totalText.Bind(TextBlock.TextProperty, new Binding("Total") { StringFormat = "C" });
        totalText.Bind(TextBlock.FontFamilyProperty, totalText.GetResourceObservable("MonospaceFont"));
        totalText.Bind(TextBlock.ForegroundProperty, new Binding("IsPositive") { Converter = BoolToColorConverter.PositiveNegative });
        grid.Children.Add(totalText);

        var shareText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(shareText, 3);
        shareText.Bind(TextBlock.TextProperty, new Binding("PercentageDisplay"));
        shareText.Bind(TextBlock.ForegroundProperty, shareText.GetResourceObservable("TextSecondaryBrush"));
        grid.Children.Add(shareText);

        // The stretch setter on each item container makes category rows fill the full width. The
        // template discards its arguments and builds a new row per item, and that row gets its
        // data through DataContext.
        var categories = new ItemsControl
        {
            ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
            {
                Setters = { new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch) }
            },
            ItemTemplate = new FuncDataTemplate<IncomeExpenseCategoryRowViewModel>((_, _) => BuildCategoryRow())
        };
        categories.Bind(ItemsControl.ItemsSourceProperty, new Binding("Categories"));
        // Collapsing only hides the list; the Categories binding stays in place, so expanding
        // again needs no rebuild.
        categories.Bind(Visual.IsVisibleProperty, new Binding("IsExpanded"));
        panel.Children.Add(categories);

        return panel;
    }
}
