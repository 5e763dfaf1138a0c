/*
 * Renders a hierarchical grouped report in code-behind from the GroupedReportGridViewModel found
 * in DataContext. It tracks that view model and rebuilds the header row whenever its header cells
 * or visible columns change. Each group block is built when a ContentControl tagged with a group
 * row loads and is dropped when it unloads; the block recursively nests child groups, templated
 * detail rows whose grids are filled on their own Loaded event, and an optional subtotal row.
 * Clicking a group header flips IsExpanded only in detail mode, and the visibility of bodies and
 * chevrons is bound to IsExpanded combined with IsDetailMode.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Collections;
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
using FluentIcons.Common;
using RenlaRa.Desktop.ViewModels.Reports;
using System.ComponentModel;

namespace RenlaRa.Desktop.Controls;

public partial class GroupedReportGrid : UserControl
{
    private const double BaseIndent = 24.0;
    private const double DetailExtraIndent = 12.0;
    private const double AmountColumnWidth = 140.0;

    /// <summary>
    /// The view model currently attached through DataContext, kept so its PropertyChanged handler
    /// can be detached when DataContext changes.
    /// </summary>
    private GroupedReportGridViewModel? _vm;

    public GroupedReportGrid()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        // Detach from the previous view model first; otherwise a replaced view model would keep
        // triggering header rebuilds on this control.
        if (_vm is not null)
        {
            _vm.PropertyChanged -= OnVmPropertyChanged;
        }

        // The as-cast yields null for any other DataContext type, and the rebuild below then
        // clears the header.
        _vm = DataContext as GroupedReportGridViewModel;
        if (_vm is not null)
        {
            _vm.PropertyChanged += OnVmPropertyChanged;
        }

        RebuildHeaderRow();
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these two properties shape the header; other property changes are ignored here.
        if (e.PropertyName is nameof(GroupedReportGridViewModel.HeaderCells) or nameof(GroupedReportGridViewModel.VisibleColumns))
        {
            RebuildHeaderRow();
        }
    }

    private void RebuildHeaderRow()
    {
        if (HeaderRow is null)
        {
            return;
        }

        // With no view model or zero header cells, the header area is emptied rather than left
        // showing stale columns.
        if (_vm is null || _vm.HeaderCells.Count == 0)
        {
            HeaderRow.Child = null;
            return;
        }

        // A fresh Grid is built on each rebuild; its columns follow the header cells, e.g. cells
        // [Stretch, Width=140] give "*, 140", so header column i lines up with detail column i
        // when detail rows use matching widths.
        var grid = new Grid();
        ApplyColumnDefinitions(grid, _vm.HeaderCells);

        var headerForeground = GetResourceBrush("TextSecondaryBrush");

        for (int i = 0; i < _vm.HeaderCells.Count; i++)
        {
            var cell = _vm.HeaderCells[i];
            var text = new TextBlock
            {
                Text = cell.DisplayText,
                FontSize = 12,
                FontWeight = FontWeight.SemiBold,
                TextAlignment = cell.TextAlignment,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 8, 0),
                Foreground = headerForeground
            };
            Grid.SetColumn(text, i);
            grid.Children.Add(text);
        }

        HeaderRow.Child = grid;
    }

    /// <summary>
    /// Detail-row grids come out of the template empty; this fills them from the row stored in Tag
    /// once they load.
    /// </summary>
    private void OnDetailRowGridLoaded(object? sender, RoutedEventArgs e)
    {
        if (sender is not Grid grid)
        {
            return;
        }

        if (grid.Tag is not GroupedReportDetailRowViewModel detailRow)
        {
            return;
        }

        // Loaded can fire again when a container is re-attached, so old children are cleared to
        // avoid duplicate text blocks.
        grid.Children.Clear();

        ApplyColumnDefinitions(grid, detailRow.Cells);

        var foreground = GetResourceBrush("TextPrimaryBrush");
        var monoFont = GetResourceFontFamily("MonospaceFont");

        for (int i = 0; i < detailRow.Cells.Count; i++)
        {
            var cell = detailRow.Cells[i];
            // The first cell's left margin is the row's Indent rather than 8, so depth shows in
            // the first column; an Indent of 36 gives a 36-pixel margin.
            var text = new TextBlock
            {
                Text = cell.DisplayText,
                FontSize = 12,
                TextAlignment = cell.TextAlignment,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(i == 0 ? detailRow.Indent : 8, 0, 8, 0),
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = foreground
            };

            // Monospace is applied only to numeric cells and only when the font resource was
            // found; other cells keep the default font.
            if (cell.IsNumeric && monoFont is not null)
            {
                text.FontFamily = monoFont;
            }

            Grid.SetColumn(text, i);
            grid.Children.Add(text);
        }
    }

    /// <summary>
    /// Builds the whole subtree at once: the header stays visible, while the body holds child
    /// blocks, then detail rows, then an optional subtotal. ShowSubtotals is read only at build
    /// time, so later changes reach a block only after it is rebuilt.
    /// </summary>
    private Control BuildGroupBlock(GroupedReportRowViewModel row)
    {
        var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch };

        var header = BuildGroupHeader(row);
        stack.Children.Add(header);

        var bodyStack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch };

        bodyStack.Bind(Visual.IsVisibleProperty, BuildDetailModeAndExpandedBinding(row));

        if (row.HasChildren)
        {
            foreach (var child in row.Children)
            {
                bodyStack.Children.Add(BuildGroupBlock(child));
            }
        }

        if (row.HasDetailRows)
        {
            var items = new ItemsControl
            {
                ItemsSource = row.DetailRows,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ItemContainerTheme = BuildStretchTheme()
            };

            items.ItemTemplate = BuildDetailRowTemplate();

            bodyStack.Children.Add(items);
        }

        if (_vm?.ShowSubtotals == true)
        {
            bodyStack.Children.Add(BuildSubtotalRow(row));
        }

        stack.Children.Add(bodyStack);

        return stack;
    }

    /// <summary>
    /// Shows a body only when the group is expanded and the grid is in detail mode; outside detail
    /// mode every body is hidden whatever IsExpanded says.
    /// </summary>
    private MultiBinding BuildDetailModeAndExpandedBinding(GroupedReportRowViewModel row)
    {
        return new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings =
            {
                new Binding(nameof(GroupedReportRowViewModel.IsExpanded)) { Source = row },
                new Binding(nameof(GroupedReportGridViewModel.IsDetailMode)) { Source = _vm! }
            }
        };
    }

    private Binding BuildDetailModeBinding()
    {
        return new Binding(nameof(GroupedReportGridViewModel.IsDetailMode)) { Source = _vm! };
    }

    private Border BuildGroupHeader(GroupedReportRowViewModel row)
    {
        // The row goes into Tag so the press handler can find which group to toggle; the left
        // padding of 8 plus HeaderIndent indents nested levels.
        var border = new Border
        {
            Cursor = new Cursor(StandardCursorType.Hand),
            Tag = row,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(8 + row.HeaderIndent, 8, 8, 8)
        };

        border.Classes.Add("grg-band-header");
        if (row.Level > 1)
        {
            border.Classes.Add("grg-band-header-sub");
        }

        border.PointerPressed += OnGroupHeaderPressed;

        // Fixed layout: a 20-pixel chevron column, a star label column, and a 140-pixel subtotal
        // column.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("20, *, 140")
        };

        var chevronForeground = GetResourceBrush("TextSecondaryBrush");

        var chevronExpanded = new FluentIcons.Avalonia.Fluent.SymbolIcon
        {
            Symbol = Symbol.ChevronDown,
            FontSize = row.Level == 1 ? 12 : 11,
            Foreground = chevronForeground,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Together with the collapsed chevron's binding, exactly one chevron shows in detail mode,
        // and both are hidden outside it.
        chevronExpanded.Bind(Visual.IsVisibleProperty, BuildDetailModeAndExpandedBinding(row));
        Grid.SetColumn(chevronExpanded, 0);

        var chevronCollapsed = new FluentIcons.Avalonia.Fluent.SymbolIcon
        {
            Symbol = Symbol.ChevronRight,
            FontSize = row.Level == 1 ? 12 : 11,
            Foreground = chevronForeground,
            VerticalAlignment = VerticalAlignment.Center
        };
        var showCollapsedBinding = new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings =
            {
                new Binding(nameof(GroupedReportRowViewModel.IsExpanded)) { Source = row, Converter = BoolConverters.Not },
                BuildDetailModeBinding()
            }
        };
        chevronCollapsed.Bind(Visual.IsVisibleProperty, showCollapsedBinding);
        Grid.SetColumn(chevronCollapsed, 0);

        var label = new TextBlock
        {
            Text = row.Label,
            FontWeight = row.Level == 1 ? FontWeight.Bold : FontWeight.SemiBold,
            FontSize = row.Level == 1 ? 13 : 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 0, 0),
            Foreground = GetResourceBrush("TextPrimaryBrush")
        };
        Grid.SetColumn(label, 1);

        // The "C" format uses the current culture's currency symbol and decimals.
        var subtotalText = new TextBlock
        {
            Text = row.Subtotal.ToString("C"),
            FontWeight = row.Level == 1 ? FontWeight.Bold : FontWeight.SemiBold,
            FontSize = row.Level == 1 ? 13 : 12,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
            FontFamily = GetResourceFontFamily("MonospaceFont"),
            Foreground = GetResourceBrush("TextPrimaryBrush")
        };
        Grid.SetColumn(subtotalText, 2);

        grid.Children.Add(chevronExpanded);
        grid.Children.Add(chevronCollapsed);
        grid.Children.Add(label);
        grid.Children.Add(subtotalText);
        border.Child = grid;

        return border;
    }

    /// <summary>
    /// Uses the same left padding as the group header so the subtotal lines up under its group
    /// label.
    /// </summary>
    private Border BuildSubtotalRow(GroupedReportRowViewModel row)
    {
        var border = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(8 + row.HeaderIndent, 6, 8, 6)
        };

        border.Classes.Add("grg-band-subtotal");

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*, 140")
        };

        // ShowTransactionCount is read at build time; a TransactionCount of 3 gives "Subtotal (3
        // transactions)".
        var labelText = _vm?.ShowTransactionCount == true
            ? $"Subtotal ({row.TransactionCount} transactions)"
            : "Subtotal";

        var label = new TextBlock
        {
            Text = labelText,
            FontStyle = FontStyle.Italic,
            FontWeight = FontWeight.SemiBold,
            FontSize = 11,
            Foreground = GetResourceBrush("TextSecondaryBrush"),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(label, 0);

        var value = new TextBlock
        {
            Text = row.Subtotal.ToString("C"),
            FontWeight = FontWeight.SemiBold,
            FontSize = 12,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
            FontFamily = GetResourceFontFamily("MonospaceFont"),
            Foreground = GetResourceBrush("TextPrimaryBrush")
        };
        Grid.SetColumn(value, 1);

        grid.Children.Add(label);
        grid.Children.Add(value);
        border.Child = grid;

        return border;
    }

    /// <summary>
    /// Clears existing definitions first so reapplying to a reused grid does not append extra
    /// columns. Stretch wins over Width (Stretch with Width 100 still gives a star column), an
    /// explicit Width gives fixed pixels, and anything else sizes to content.
    /// </summary>
    private static void ApplyColumnDefinitions(
        Grid grid,
        IReadOnlyList<GroupedReportCellViewModel> cells)
    {
        grid.ColumnDefinitions.Clear();
        foreach (var cell in cells)
        {
            var def = new ColumnDefinition();
            if (cell.Stretch)
            {
                def.Width = new GridLength(1, GridUnitType.Star);
            }
            else if (cell.Width.HasValue)
            {
                def.Width = new GridLength(cell.Width.Value);
            }
            else
            {
                def.Width = GridLength.Auto;
            }
            grid.ColumnDefinitions.Add(def);
        }
    }

    /// <summary>
    /// ItemsControl wraps each item in a ContentPresenter; this theme stretches those presenters so
    /// detail rows span the full width.
    /// </summary>
    private static ControlTheme BuildStretchTheme()
    {
        return new ControlTheme(typeof(ContentPresenter))
        {
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch)
            }
        };
    }

    private IDataTemplate BuildDetailRowTemplate()
    {
        return new FuncDataTemplate<GroupedReportDetailRowViewModel>((row, _) =>
        {
            // A null item gets an empty placeholder control instead of a row.
            if (row is null)
            {
                return new Control();
            }

            var border = new Border();
            border.Classes.Add("grg-detail-row");

            var grid = new Grid
            {
                Tag = row
            };
            // Cells are added later in OnDetailRowGridLoaded, using the row kept in the grid's
            // Tag.
            grid.Loaded += OnDetailRowGridLoaded;
            border.Child = grid;

            return border;
        });
    }

    /// <summary>
    /// Builds a group's content once while it is attached; the Content check skips rebuilding if
    /// Loaded fires again without an Unloaded in between.
    /// </summary>
    private void OnGroupRowLoaded(object? sender, RoutedEventArgs e)
    {
        if (sender is not ContentControl cc)
        {
            return;
        }

        if (cc.Tag is not GroupedReportRowViewModel row)
        {
            return;
        }

        if (cc.Content is not null)
        {
            return;
        }

        cc.Content = BuildGroupBlock(row);
    }

    private void OnGroupRowUnloaded(object? sender, RoutedEventArgs e)
    {
        if (sender is not ContentControl cc)
        {
            return;
        }

        // Dropping the content on unload releases the built subtree; the next Loaded rebuilds it
        // from the row with current settings.
        cc.Content = null;
    }

    private void OnGroupHeaderPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Border border)
        {
            return;
        }

        if (border.Tag is not GroupedReportRowViewModel row)
        {
            return;
        }

        // Clicks are ignored outside detail mode; with no view model attached, toggling is still
        // allowed.
        if (_vm is not null && !_vm.IsDetailMode)
        {
            return;
        }

        row.IsExpanded = !row.IsExpanded;
        // Marking the press handled stops it from bubbling further to ancestor controls.
        e.Handled = true;
    }

    /// <summary>
    /// Looks up a resource for the application's current theme variant and returns null when it is
    /// missing or not a brush. Brushes are read once at build time, so already-built controls keep
    /// their colours after a theme change.
    /// </summary>
    private IBrush? GetResourceBrush(string key)
    {
        if (this.TryFindResource(key, Avalonia.Application.Current?.ActualThemeVariant, out var resource))
        {
            return resource as IBrush;
        }
        return null;
    }

    /// <summary>
    /// Same lookup as GetResourceBrush but for a FontFamily; callers skip setting the font when
    /// this returns null.
    /// </summary>
    private FontFamily? GetResourceFontFamily(string key)
    {
        if (this.TryFindResource(key, Avalonia.Application.Current?.ActualThemeVariant, out var resource))
        {
            return resource as FontFamily;
        }
        return null;
    }
}
