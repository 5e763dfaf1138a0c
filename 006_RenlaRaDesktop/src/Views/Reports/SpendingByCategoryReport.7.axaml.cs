using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Application.Reporting.Models;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Views.Reports;

public partial class SpendingByCategoryReport : UserControl
{
    private void OnSubcategoryRowPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a double click drills in; a single press on the header falls through so it can be
        // handled elsewhere on the row.
        if (e.ClickCount != 2) return;
        if (sender is not Control { Tag: SpendingByCategoryRow row }) return;
        if (DataContext is not SpendingByCategoryViewModel vm) return;

        // Rows that qualify for stop-loss routing go there instead of drilling, and the drill path
        // is left untouched.
        if (StopLossDrillHelper.ShouldRouteToStopLoss(vm, row))
        {
            StopLossDrillHelper.RouteToStopLoss(vm);
            e.Handled = true;
            return;
        }

        // The drilled subcategory path extends the current category path with a colon separator;
        // at the top level it is just the row label, so "Food" plus "Dining" gives "Food:Dining".
        vm.DrilledSubcategoryPath =
            string.IsNullOrEmpty(vm.DrilledCategoryPath)
                ? row.Label
                : $"{vm.DrilledCategoryPath}:{row.Label}";
        var window = TopLevel.GetTopLevel(this) as Window;
        vm.RefreshCommand.Execute(window);
        e.Handled = true;
    }

    /// <summary>
    /// Builds a subcategory row: a clickable header with expand chevron, label,
    /// amount, share and count, followed by the row's transactions when expanded.
    /// </summary>
    private Control BuildSubcategoryRow()
    {
        var root = new StackPanel();

        var header = new Border
        {
            Padding = new Thickness(8, 6, 8, 6),
            Margin  = new Thickness(28, 0, 0, 0),
            Cursor  = new Cursor(StandardCursorType.Hand),
            Background = Brushes.Transparent,
            [!Control.TagProperty] = new Binding(),
        };
        // Registered for both direct and bubbling presses so clicks on the label, amount or count
        // cells inside the header still reach the drill handler.
        header.AddHandler(PointerPressedEvent, OnSubcategoryRowPressed,
                          RoutingStrategies.Direct | RoutingStrategies.Bubble);
        header[!Border.BorderBrushProperty] = new DynamicResourceExtension("BorderSubtleBrush");
        header.BorderThickness = new Thickness(0, 0, 0, 1);

        // Columns are chevron, label, amount, share and count; the fixed widths keep amounts lined
        // up with the other subcategory rows.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,120,80,80") };

        var chevron = new Panel { VerticalAlignment = VerticalAlignment.Center, Width = 16 };
        Grid.SetColumn(chevron, 0);
        // Exactly one chevron shows at a time: down when IsExpanded is true, right when it is
        // false.
        chevron.Children.Add(new SymbolIcon
        {
            Symbol   = Symbol.ChevronDown,
            FontSize = 11,
            [!Visual.IsVisibleProperty] = new Binding("IsExpanded"),
            [!FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
        });
        chevron.Children.Add(new SymbolIcon
        {
            Symbol   = Symbol.ChevronRight,
            FontSize = 11,
            [!Visual.IsVisibleProperty] = new Binding("!IsExpanded"),
            [!FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
        });
        grid.Children.Add(chevron);

        var label = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Label"),
            FontSize          = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin            = new Thickness(8, 0, 0, 0),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
        };
        Grid.SetColumn(label, 1);
        grid.Children.Add(label);

        var amount = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Amount") { StringFormat = "C" },
            TextAlignment = TextAlignment.Right,
            [!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("MonospaceFont"),
            FontSize          = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin            = new Thickness(12, 0, 12, 0),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush"),
        };
        Grid.SetColumn(amount, 2);
        grid.Children.Add(amount);

        var percent = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Percent") { StringFormat = "{0:F1}%" },
            TextAlignment     = TextAlignment.Right,
            FontSize          = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin            = new Thickness(12, 0, 12, 0),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
        };
        Grid.SetColumn(percent, 3);
        grid.Children.Add(percent);

        var count = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("TransactionCount"),
            TextAlignment     = TextAlignment.Right,
            FontSize          = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin            = new Thickness(12, 0, 12, 0),
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush"),
        };
        Grid.SetColumn(count, 4);
        grid.Children.Add(count);

        header.Child = grid;
        root.Children.Add(header);

        var transactions = new ItemsControl
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding("Transactions"),
            [!Visual.IsVisibleProperty] = new Binding("IsExpanded"),
            ItemContainerTheme = new ControlTheme(typeof(ContentPresenter))
            {
                Setters = { new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch) },
            },
            ItemTemplate = new FuncDataTemplate<TransactionRowViewModel>((_, _) => BuildTransactionRow()),
        };
        root.Children.Add(transactions);

        return root;
    }

    // Auto-drill state — persists across tab switches and refreshes so the toggle
    // reflects the user's last choice every time they return to this tab.
    private bool _autoDrillOn;
    /// <summary>
    /// Kept in step with the breadcrumb strip's scroll position through ScrollChanged.
    /// </summary>
    private double _hScrollOffset;
    private SpendingByCategoryViewModel? _subscribedVm;

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        // Posting at Loaded priority lets the grid take the new report rows first, so
        // ResolveLabel sees current rows.
        if (args.PropertyName == nameof(SpendingByCategoryViewModel.Report))
            Dispatcher.UIThread.Post(RebuildBreadcrumbs,
                                     DispatcherPriority.Loaded);

        if (args.PropertyName == nameof(SpendingByCategoryViewModel.AutoDrillEnabled))
            Dispatcher.UIThread.Post(SyncAutoDrillToggle,
                                     DispatcherPriority.Loaded);
    }

    public SpendingByCategoryReport()
    {
        InitializeComponent();
        Loaded += (_, _) => RebuildBreadcrumbs();
        IncomeToggle.ValueChanged += OnIncomeToggleChanged;
        AutoDrillToggle.Toggled += OnAutoDrillToggle;
        MinAmountButton.Flyout = BuildMinAmountFlyout();

        // Track the breadcrumb strip's horizontal scroll offset.
        BreadcrumbScroll.ScrollChanged += (_, _) =>
            _hScrollOffset = BreadcrumbScroll.Offset.X;

        // Runs on every DataContext change, moving the single PropertyChanged handler to the new
        // view model.
        DataContextChanged += (_, _) =>
        {
            if (_subscribedVm is not null)
                _subscribedVm.PropertyChanged -= OnViewModelPropertyChanged;
            _subscribedVm = null;
            if (DataContext is not SpendingByCategoryViewModel vm) return;
            _subscribedVm = vm;
            vm.PropertyChanged += OnViewModelPropertyChanged;
            // The first rebuild and toggle sync happen right away for a newly assigned view model
            // instead of waiting for a property change.
            Dispatcher.UIThread.Post(RebuildBreadcrumbs, DispatcherPriority.Loaded);
            Dispatcher.UIThread.Post(SyncAutoDrillToggle, DispatcherPriority.Loaded);
        };
    }

    /// <summary>
    /// Converts the category path colon-separator to Unicode right chevrons for the
    /// breadcrumb strip. E.g. "Food:Dining" becomes "Food  ›  Dining".
    /// </summary>
    public static string PathToBreadcrumb(string? path)
        => string.IsNullOrEmpty(path) ? "" : path.Replace(":", "  ›  ");

    /// <summary>
    /// Restores the "Transactions" column header after it was overwritten by a navigation event.
    /// </summary>
    private void RestoreTxnHeader()
    {
        TxnGridHeader.Content = new TextBlock
        {
            Text       = "Transactions",
            FontSize   = 12,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brushes.White,
        };
    }

    /// <summary>
    /// Resolves a path segment to a human-readable category/subcategory name
    /// by scanning the rows already loaded in <see cref="DetailGrid"/>. Falls
    /// back to the raw segment when no row matches (e.g. when we navigate above
    /// the originally drilled-into category, the label row has been replaced).
    /// </summary>
    private static string ResolveLabel(IEnumerable<SpendingByCategoryRow>? rows, string segment)
    {
        // Empty segments and a missing row list return the segment unchanged.
        if (string.IsNullOrEmpty(segment) || rows is null) return segment;
        var match = rows.FirstOrDefault(r => r.CategoryId.ToString() == segment);
        // SpendingByCategoryRow is used here as a struct: FirstOrDefault on no match yields a
        // default row whose Label is null, so the raw segment comes back instead of throwing.
        return string.IsNullOrEmpty(match.Label) ? segment : match.Label;
    }

    /// <summary>
    /// Builds a rich breadcrumb control from the current drill path.
    /// "None &gt; Food &gt; Dining &gt;" — all but the last segment are clickable links.
    /// </summary>
    private void RebuildBreadcrumbs()
    {
        if (DataContext is not SpendingByCategoryViewModel vm)
            return;

        // Resolve segments to display labels using the rows currently in the grid.
        // Labels are HTML-encoded so category names containing & < > "
        // render literally instead of being silently mangled by HtmlTextBlock.
        var resolved = vm.DrillHistory
            .Select(id => System.Net.WebUtility.HtmlEncode(ResolveLabel(vm.Report?.ByCategory, id)))
            .ToList();
        var currentPath = vm.DrilledCategoryPath;
        var lastResolved = currentPath is { Length: > 0 }
            ? System.Net.WebUtility.HtmlEncode(
                ResolveLabel(vm.Report?.ByCategory, currentPath))
            : null;

        var sb    = new System.Text.StringBuilder();
        // Quotes in hrefs become %22 so a segment cannot close the href attribute early.
        var escape = new System.Text.RegularExpressions.Regex("\"");
        const string bcColor  = "#CED6E2";
        const string current  = "#1A1F2E";

        var items = new List<string>();

        // "None" root item (always shown)
        items.Add(vm.DrillTopSegment is not null
            ? $"<a href=\"{escape.Replace(vm.DrillTopSegment, "%22")}\" style=\"color:{bcColor};text-decoration:none\">None</a>"
            : $"<span style=\"color:{current};font-weight:bold\">None</span>");

        // Back button
        if (vm.CurrentHistoryIndex > 0)
            items.Add($"<a href=\"#back\" style=\"color:#346A8E;text-decoration:none\">◀</a>");

        // Each resolved history segment
        var last = resolved.Count - 1;
        // Every entry except the last is a clickable link; the last is bold and is underlined only
        // when a current path is set.
        for (var i = 0; i < resolved.Count; i++)
        {
            var display = i < last

                ? $"<a href=\"{escape.Replace(vm.DrillHistory[i], "%22")}\" style=\"color:{bcColor};text-decoration:none\">{resolved[i]}</a>"
                : lastResolved is not null
                    // Current deepest level (on this row) — underlined + not clickable
                    ? $"<span style=\"color:{current};font-weight:bold;text-decoration:underline\">{resolved[i]}</span>"
                    : $"<span style=\"color:{current};font-weight:bold\">{resolved[i]}</span>";

            items.Add(display);
        }

        // Forward button
        if (vm.CanGoForward)
            items.Add($"<a href=\"#forward\" style=\"color:#346A8E;text-decoration:none\">▶</a>");

        // Join with separator
        sb.Append(string.Join(" <span style=\"color:" + bcColor + "\">›</span> ", items));

        // Auto-size the breadcrumb host to its content
        BreadcrumbHost.Width = double.NaN;
        BreadcrumbHost.Content = new HtmlTextBlock
        {
            Html       = sb.ToString(),
            FontSize   = 14,
            FontWeight = FontWeight.Medium,
            Foreground = new SolidColorBrush(Color.Parse(current)),
        };
    }


    /// <summary>
    /// Handles clicks on breadcrumb links by parsing the embedded href attributes.
    /// </summary>
    private void OnBreadcrumbLinkClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SpendingByCategoryViewModel vm)
            return;

        // Clicks that do not come from an HtmlTextBlock leave href null, and null is passed to
        // GoToHistoryPathCommand.
        var href = e.Source is HtmlTextBlock htb ? htb.LinkAttributes?["href"] : null;
        // The back and forward anchors are sentinel hrefs and have to be checked before the
        // general history-path navigation.
        if (href is "#back")    { vm.GoBackByIndexCommand.Execute(string.IsNullOrEmpty(href) ? null : href); return; }
        if (href is "#forward") { vm.GoForwardByIndexCommand.Execute(string.IsNullOrEmpty(href) ? null : href); return; }

        vm.GoToHistoryPathCommand.Execute(string.IsNullOrEmpty(href) ? null : href);
    }

    /// <summary>
    /// Toggles between Expenses ↔ Income. Resets the drill-down path (which
    /// is category-specific and wouldn't carry across) and refreshes.
    /// </summary>
    private void OnIncomeToggleChanged(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SpendingByCategoryViewModel vm
            || ReferenceEquals(sender, IncomeToggle.IsChecked)) return;

        // Clearing the path and history before the refresh makes the switch start again at the top
        // level.
        vm.DrilledCategoryPath    = null;
        vm.DrillHistory.Clear();
        _autoDrillOn              = false;

        var window = TopLevel.GetTopLevel(this) as Window;
        vm.RefreshCommand.Execute(window);
    }

    /// <summary>
    /// Toggles recursive auto-drill within the drilled subcategory. Turning it off
    /// resets the drill path to the top-level categories (stale deep paths would
    /// otherwise linger in history), then reloads with auto-drill-to-leaf.
    /// </summary>
    private void OnAutoDrillToggle(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SpendingByCategoryViewModel vm) return;
        if (ReferenceEquals(sender, AutoDrillToggle.IsChecked)) return;

        // IsChecked may be null; only true turns auto-drill on.
        vm.AutoDrillEnabled = AutoDrillToggle.IsChecked == true;

        // Turning auto-drill off resets the drill path so deep paths do not remain in history;
        // turning it on keeps the current path.
        if (!vm.AutoDrillEnabled)
        {
            vm.DrilledCategoryPath = null;
            vm.DrillHistory.Clear();
        }

        var window = TopLevel.GetTopLevel(this) as Window;
        // Posting at Background priority lets the toggle finish its own state change before the
        // refresh starts.
        Dispatcher.UIThread.Post(() => vm.RefreshCommand.Execute(window), DispatcherPriority.Background);
    }

    /// <summary>
    /// Syncs the ToggleSwitch checked state from the ViewModel without triggering
    /// OnAutoDrillToggle. Called on DataContextChanged (tab switch back).
    /// </summary>
    private void SyncAutoDrillToggle()
    {
        if (DataContext is not SpendingByCategoryViewModel vm) return;
        // Mirrors the view model in the field before setting IsChecked.
        _autoDrillOn = vm.AutoDrillEnabled;
        AutoDrillToggle.IsChecked = _autoDrillOn;
    }

    /// <summary>
    /// Hidden-amount flyout: a single numeric field for the min-amount filter. Enter
    /// in the field applies and closes; the Clear button resets to $0 (show all).
    /// </summary>
    private MenuFlyout BuildMinAmountFlyout()
    {
        // The starting value is read once, when the flyout is built in the constructor, so later
        // MinAmount changes are not shown in the box.
        var current = (DataContext as SpendingByCategoryViewModel)?.MinAmount ?? 0m;

        var box = new NumericUpDown
        {
            Minimum                = 0,
            Maximum                = 10_000_000,
            Increment              = 1,
            FormatString           = "C",
            ParsingNumberStyle     = System.Globalization.NumberStyles.Currency,
            ShowButtonSpinner      = false,
            Width                  = 120,
            Value                  = current,
            VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center,
        };

        void Apply(decimal amount, MenuFlyout flyout)
        {
            // The flyout closes before the DataContext check, so it closes even when no view model
            // is attached.
            flyout.Hide();
            if (DataContext is not SpendingByCategoryViewModel vm) return;
            var window = TopLevel.GetTopLevel(this) as Window;
            // Fire-and-forget: the task is discarded and its result is never observed here.
            _ = vm.ApplyMinAmountAsync(amount, window);
        }

        var flyout = new MenuFlyout();
        var panel  = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 8 };

        box.KeyDown += (_, e) =>
        {
            if (e.Key != Avalonia.Input.Key.Return) return;
            // An empty box counts as 0, the same as Clear.
            var amt = box.Value is { } v ? (decimal)v : 0m;
            Apply(amt, flyout);
        };
        panel.Children.Add(new TextBlock { Text = "At least", VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Foreground = this.FindResource("TextSecondaryBrush") as Avalonia.Media.IBrush });
        panel.Children.Add(box);

        var clearButton = new Button
        {
            Content = "Clear",
            Padding = new Avalonia.Thickness(8, 4)
        };
        // Clear applies a minimum of 0, which shows every amount.
        clearButton.Click += (_, _) => Apply(0, flyout);

        panel.Children.Add(clearButton);

        // A single transparent MenuItem holds the input panel so the MenuFlyout can show a custom
        // row rather than a plain menu entry.
        var host = new MenuItem { Background = Avalonia.Media.Brushes.Transparent };
        host.IsHitTestVisible = true;
        host.CornerRadius = new Avalonia.CornerRadius(0);
        host.Padding = new Avalonia.Thickness(0, 0, 0, 0);
        host.Icon = null;
        host.Header = panel;
        flyout.Items.Add(host);

        return flyout;
    }
}
