/*
 * Code-behind for the profit-and-loss report view, which forwards user input to the
 * ProfitLossReportViewModel held in DataContext. The constructor loads the XAML and then watches
 * for a new DataContext, so view-model subscriptions happen only once a ProfitLossReportViewModel
 * is assigned. Clicking a group header runs the view model's collapse toggle, and picking an
 * account row in a line grid stores that row on the view model before opening the drill-down
 * overlay. BuildExpenseGroupView builds one collapsible expense group in code, with a header, a
 * line grid and a subtotal row, all bound to the group's properties.
 */
namespace RenlaRa.Desktop.Views.Reports;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Reports;

public partial class ProfitLossReport : UserControl
{
    public ProfitLossReport()
    {
        AvaloniaXamlLoader.Load(this);
        // Subscribing after the load means the handler sees the DataContext set by the parent, not
        // any value applied while the XAML was being loaded.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is ProfitLossReportViewModel vm)
        {
            // Each time a ProfitLossReportViewModel arrives, its property changes are routed to
            // OnViewModelPropertyChanged.
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ProfitLossReportViewModel.ShowDrillDown))
        {
            if (DataContext is ProfitLossReportViewModel vm && vm.ShowDrillDown && vm.SelectedRow is not null)
            {
            }
        }
    }

    private void OnExpenseGroupHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        // The header's Tag supplies the group key; the command runs only when that Tag is a string
        // and the view model is present.
        if (sender is Avalonia.Controls.Border border
            && border.Tag is string groupName
            && DataContext is ProfitLossReportViewModel vm)
        {
            vm.ToggleExpenseGroupCollapsedCommand.Execute(groupName);
        }
    }

    private void OnPLRowSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not Avalonia.Controls.DataGrid grid) return;
        if (DataContext is ProfitLossReportViewModel vm)
        {
            // Only rows whose Type is Account react; header or total rows of other types leave the
            // selection and overlay untouched.
            if (grid.SelectedItem is PLLineItemViewModel { Type: RenlaRa.Desktop.ViewModels.Reports.PLLineItemType.Account } row)
            {
                // SelectedRow is set first, so the view model already holds the chosen row when it
                // is handed to the overlay.
                vm.SelectedRow = row;
                MainWindowView.ShowDrillDownOverlay(vm);
            }
        }
    }

    private Control BuildExpenseGroupView()
    {
        var group = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };

        var header = new Avalonia.Controls.Border
        {
            Padding = new Thickness(12, 6, 12, 6),
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        header.Bind(Avalonia.Controls.Border.BackgroundProperty, new DynamicResourceExtension("BackgroundTertiaryBrush"));
        // An empty Binding binds Tag to the whole data context, which OnExpenseGroupHeaderPressed
        // later reads as the group key.
        header.Bind(TagProperty, new Binding());
        header.AddHandler(PointerPressedEvent, OnExpenseGroupHeaderPressed);
        group.Children.Add(header);

        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        header.Child = headerGrid;

        // Both chevrons sit in the same Panel cell, overlapping; their visibility bindings ensure
        // only one shows at a time.
        var chevrons = new Panel
        {
            Margin = new Thickness(0, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        headerGrid.Children.Add(chevrons);

        var expandedIcon = new FluentIcons.Avalonia.Fluent.SymbolIcon { Symbol = FluentIcons.Common.Symbol.ChevronDown, FontSize = 10 };
        expandedIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        expandedIcon.Bind(IsVisibleProperty, new Binding("IsExpanded"));
        chevrons.Children.Add(expandedIcon);

        var collapsedIcon = new FluentIcons.Avalonia.Fluent.SymbolIcon { Symbol = FluentIcons.Common.Symbol.ChevronRight, FontSize = 10 };
        collapsedIcon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        // The "!" prefix negates IsExpanded, so this arrow shows exactly when the down arrow is
        // hidden.
        collapsedIcon.Bind(IsVisibleProperty, new Binding("!IsExpanded"));
        chevrons.Children.Add(collapsedIcon);

        var groupName = new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 12 };
        Grid.SetColumn(groupName, 1);
        groupName.Bind(TextBlock.TextProperty, new Binding("Name"));
        groupName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        headerGrid.Children.Add(groupName);

        var lines = new Avalonia.Controls.DataGrid
        {
            CanUserSortColumns = false,
            HeadersVisibility = DataGridHeadersVisibility.None,
            SelectionMode = DataGridSelectionMode.Single,
        };
        lines.Classes.Add("report-datagrid");
        lines.Bind(Avalonia.Controls.DataGrid.ItemsSourceProperty, new Binding("Items"));
        // Collapsing a group hides its line grid, while the header and subtotal row stay visible.
        lines.Bind(IsVisibleProperty, new Binding("IsExpanded"));
        // Every group grid shares OnPLRowSelected, so a selection in any group opens the same
        // drill-down flow.
        lines.SelectionChanged += OnPLRowSelected;
        lines.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Category",
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            CellTemplate = new FuncDataTemplate<PLLineItemViewModel>((_, _) => BuildCategoryCell()),
        });
        lines.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Amount",
            Width = new DataGridLength(150),
            CellTemplate = new FuncDataTemplate<PLLineItemViewModel>((_, _) => BuildAmountCell()),
        });
        lines.Columns.Add(new DataGridTemplateColumn
        {
            Header = "Change",
            Width = new DataGridLength(100),
            CellTemplate = new FuncDataTemplate<PLLineItemViewModel>((_, _) => BuildChangeCell()),
        });
        group.Children.Add(lines);

        var subtotalRow = new Avalonia.Controls.Border
        {
            Padding = new Thickness(24, 4, 12, 4),
            BorderThickness = new Thickness(0, 1, 0, 0),
        };
        subtotalRow.Bind(Avalonia.Controls.Border.BorderBrushProperty, new DynamicResourceExtension("BorderSubtleBrush"));
        group.Children.Add(subtotalRow);

        // The "*,150,100" columns match the grid's star, 150 and 100 widths, so subtotal figures
        // line up under Amount and Change.
        var subtotalGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,150,100") };
        subtotalRow.Child = subtotalGrid;

        var subtotalLabel = new TextBlock
        {
            Text = "Subtotal",
            FontWeight = FontWeight.SemiBold,
            FontSize = 12,
        };
        subtotalLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        subtotalGrid.Children.Add(subtotalLabel);

        var subtotalAmount = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 12,
            TextAlignment = TextAlignment.Right,
        };
        Grid.SetColumn(subtotalAmount, 1);
        // Format "C" renders the subtotal as currency in the current culture, for example 1234.5
        // as $1,234.50 under en-US.
        subtotalAmount.Bind(TextBlock.TextProperty, new Binding("Subtotal") { StringFormat = "C" });
        // A monospace font keeps digits the same width, so right-aligned amounts line up column by
        // column.
        subtotalAmount.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        subtotalAmount.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        subtotalGrid.Children.Add(subtotalAmount);

        var subtotalChange = new TextBlock
        {
            FontSize = 12,
            TextAlignment = TextAlignment.Right,
        };
        Grid.SetColumn(subtotalChange, 2);
        subtotalChange.Bind(TextBlock.TextProperty, new Binding("ChangeText"));
        subtotalChange.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("MonospaceFont"));
        subtotalChange.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        subtotalGrid.Children.Add(subtotalChange);

        return group;
    }
}
