/*
 * Code-behind for the transactions list. It wires a filter text box and search button to a global
 * text search, turns DataGrid header clicks into sort settings on the view model's ViewCommand,
 * and builds a row of query buttons from SQL files in a Queries folder beside the app. Search text
 * and custom SQL leave the view as TransactionQueryMessage and TransactionSqlMessage through the
 * weak-reference messenger, so the view holds no reference to whatever runs them. The Enter,
 * Escape and button handlers share the search state in _currentFilter and _currentSymbol, and
 * SearchBtn_Click decides whether to set or clear a filter.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.Views.Transactions;

public partial class TransactionListView : UserControl
{
    /// <summary>
    /// Active trimmed search text, or null when no global filter is applied; SearchBtn_Click
    /// compares new input against it to detect a repeat click.
    /// </summary>
    private string? _currentFilter;
    /// <summary>
    /// Icon shown on the search button: Filter when no filter is active, FilterDismiss while one
    /// is, so the button reads as a clear action.
    /// </summary>
    private FluentIcons.Common.Symbol _currentSymbol = FluentIcons.Common.Symbol.Filter;

    public TransactionListView()
    {
        InitializeComponent();
        // TextBox filter events
        FilterBox.TextChanged += OnFilterTextChanged;
        FilterBox.KeyDown += OnFilterKeyDown;
        // Hiding the button here as well as in OnFilterTextChanged keeps it hidden even if the
        // text was already empty and no change event fires.
        ClearBtn.Click += (_, _) => { FilterBox.Text = ""; ClearBtn.IsVisible = false; };
        // DataGrid sort — user header click overrides OrderBy
        void WireSrt(DataGrid dg)
        {
            dg.Sorting += (_, e) =>
            {
                e.Handled = true; // prevent DataGrid default collection.Sort()
                // A column without a string Tag, a missing view model or a null ViewCommand still
                // has its default sort suppressed, so the click does nothing at all.
                if (e.Column?.Tag is string tag &&
                    DataContext is TransactionListViewModel vm &&
                    vm.ViewCommand is { } cmd)
                {
                    // The column Tag, not the header, is the sort key, e.g. the
                    // "TransactionNumber" column sorts by "Number".
                    // A column with no sort direction yet toggles from the last sort on the same key.
                    var level = e.Column!.SortDirection is { } dir
                        ? (int)dir
                        : (cmd.AccessKey == tag && cmd.AccessLevel == (int)System.ComponentModel.ListSortDirection.Ascending
                            ? (int)System.ComponentModel.ListSortDirection.Descending
                            : (int)System.ComponentModel.ListSortDirection.Ascending);
                    // Example: clicking a Tag "Amount" column with no direction after an ascending
                    // sort on "Amount" stores key "Amount" and level Descending.
                    cmd.AccessKey = tag;
                    cmd.AccessLevel = level;
                    // Reassigning passes the edited command back through the view model's property
                    // setter instead of leaving it changed only in place.
                    vm.ViewCommand = cmd;
                }
            };
        }
        WireSrt((DataGrid)GlobalList);
        // Load custom queries from disk on initial render
        Dispatcher.UIThread.InvokeAsync(LoadQueryButtons).GetTask().ContinueWith(_ => Dispatcher.UIThread.InvokeAsync(LoadQueryButtons));
    }

    /// <summary>
    /// The constructor queues this twice, the second run after the first finishes; because the
    /// panel is cleared before any buttons are added, the second pass replaces the buttons rather
    /// than duplicating them.
    /// </summary>
    private void LoadQueryButtons()
    {
        var dir = Path.Combine(AppContext.BaseDirectory, "Queries");
        // A missing Queries folder returns before the clear, so existing buttons stay.
        if (!Directory.Exists(dir)) return;
        QueryPanel.Children.Clear();
        // Load filter buttons: Filter.X.sql (skip any ending in .def.sql)
        foreach (var f in Directory.GetFiles(dir, "Filter.*.sql").Where(f => !Path.GetFileName(f).EndsWith(".def.sql", StringComparison.OrdinalIgnoreCase)))
        {
            // The label is everything after the first dot of the name without its extension, e.g.
            // "Filter.Big.sql" gives "Big".
            var name = Path.GetFileNameWithoutExtension(f).Split('.', 2)[1];
            var sql = File.ReadAllText(f).Trim();
            // Empty or whitespace-only files produce no button.
            if (string.IsNullOrWhiteSpace(sql)) continue;
            var btn = new Button
            {
                Background = (Avalonia.Media.IBrush)Avalonia.Application.Current!.FindResource("SemanticWarningBrush")!,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White),
                CornerRadius = new Avalonia.CornerRadius(4),
                Padding = new Avalonia.Thickness(6, 2),
                Content = new TextBlock { Text = name, FontSize = 11, MaxWidth = 150, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis },
                ToolTip = sql
            };
            // sql is declared inside the loop, so each button's handler keeps its own file's
            // query.
            btn.Click += (_, _) => ApplyCustomQuery(sql);
            QueryPanel.Children.Add(btn);
        }
        // Load button filters: Filter.X.def.sql
        foreach (var f in Directory.GetFiles(dir, "Filter.*.def.sql"))
        {
            // Here the suffix survives in the label: "Filter.Big.def.sql" gives "Filter.Big.def"
            // and then "Big.def".
            var name = Path.GetFileNameWithoutExtension(f).Split('.', 2)[1];
            var sql = File.ReadAllText(f).Trim();
            if (string.IsNullOrWhiteSpace(sql)) continue;
            var btn = new Button
            {
                Background = (Avalonia.Media.IBrush)Avalonia.Application.Current!.FindResource("SemanticWarningBrush")!,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White),
                CornerRadius = new Avalonia.CornerRadius(4),
                Padding = new Avalonia.Thickness(6, 2),
                Content = new TextBlock { Text = name, FontSize = 11, MaxWidth = 150, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis },
                ToolTip = sql
            };
            btn.Click += (_, _) => ApplyCustomQuery(sql);
            QueryPanel.Children.Add(btn);
        }
        // Load view buttons: View.X.sql → "Results Filter" (global search results columns)
        // View.X.def.sql → "Transactions" (default transactions grid columns)
        foreach (var f in Directory.GetFiles(dir, "View.*.sql").Where(f => !f.EndsWith(".def.sql", StringComparison.OrdinalIgnoreCase)))
        {
            // View buttons use the success brush, unlike the warning-coloured filter buttons, but
            // run through the same ApplyCustomQuery path.
            var name = Path.GetFileNameWithoutExtension(f).Split('.', 2)[1];
            var sql = File.ReadAllText(f).Trim();
            if (string.IsNullOrWhiteSpace(sql)) continue;
            var btn = new Button
            {
                Background = (Avalonia.Media.IBrush)Avalonia.Application.Current!.FindResource("SemanticSuccessBrush")!,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White),
                CornerRadius = new Avalonia.CornerRadius(4),
                Padding = new Avalonia.Thickness(6, 2),
                Content = new TextBlock { Text = name, FontSize = 11, MaxWidth = 150, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis },
                ToolTip = sql
            };
            btn.Click += (_, _) => ApplyCustomQuery(sql);
            QueryPanel.Children.Add(btn);
        }
        // Default views come last, so the panel order is filters, default filters, views, then
        // default views.
        foreach (var f in Directory.GetFiles(dir, "View.*.def.sql"))
        {
            var name = Path.GetFileNameWithoutExtension(f).Split('.', 2)[1];
            var sql = File.ReadAllText(f).Trim();
            if (string.IsNullOrWhiteSpace(sql)) continue;
            var btn = new Button
            {
                Background = (Avalonia.Media.IBrush)Avalonia.Application.Current!.FindResource("SemanticSuccessBrush")!,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Colors.White),
                CornerRadius = new Avalonia.CornerRadius(4),
                Padding = new Avalonia.Thickness(6, 2),
                Content = new TextBlock { Text = name, FontSize = 11, MaxWidth = 150, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis },
                ToolTip = sql
            };
            btn.Click += (_, _) => ApplyCustomQuery(sql);
            QueryPanel.Children.Add(btn);
        }
    }
    /// <summary>
    /// Wraps a user query to output standard transaction columns, then sends it for execution.
    /// LLM queries return: Date, TransactionNumber, MerchantName, Amount
    /// We wrap: SELECT Date, Number AS TransactionNumber, MerchantName, Amount FROM (query) AS q
    /// </summary>
    private void ApplyCustomQuery(string sql)
    {
        // On MSSQL wrap as subquery; others leave as-is
        var dbType = string.Empty;
        if (DataContext is TransactionListViewModel vm)
            dbType = vm.GetDbType();
        // Without a view model dbType stays empty, so the query is sent unwrapped.
        if (dbType is "MSSQL" or "Azure SQL Database" or "Fabric Warehouse")
        {
            // Example: "SELECT * FROM T" becomes "SELECT Date, Number AS TransactionNumber,
            // MerchantName, Amount FROM (SELECT * FROM T) AS q", so the inner query must return a
            // column named Number.
            sql = $"SELECT Date, Number AS TransactionNumber, MerchantName, Amount FROM ({sql}) AS q";
        }
        // Sent whether or not a view model is attached.
        WeakReferenceMessenger.Default.Send(new TransactionSqlMessage(sql));
    }
    private void OnFilterKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        // SearchBtn_Click already empties the box; the lines after it also hide the clear button,
        // which the search path leaves visible.
        if (e.Key == Avalonia.Input.Key.Enter)
        {
            SearchBtn_Click(sender, e);
            e.Handled = true;
            FilterBox.Text = "";
            ClearBtn.IsVisible = false;
        }
        else if (e.Key == Avalonia.Input.Key.Escape)
        {
            // Escape resets state directly rather than going through SearchBtn_Click, so it clears
            // even when the box holds new text.
            _currentFilter = null;
            _currentSymbol = FluentIcons.Common.Symbol.Filter;
            FilterBox.Text = "";
            ClearBtn.IsVisible = false;
            ((FluentIcons.Avalonia.Fluent.SymbolIcon)SearchBtn.Content!).Symbol = _currentSymbol;
            // Escape sends an empty string, whereas clearing through the search button sends null.
            if (DataContext is TransactionListViewModel vm)
                WeakReferenceMessenger.Default.Send(new TransactionQueryMessage(""));
            FilterBox.Text = "";
        }
    }
    private void OnFilterTextChanged(object? sender, Avalonia.Controls.TextChangedEventArgs e)
    {
        // Null Text compares as false, so the button hides; whitespace alone counts as text and
        // shows it.
        ClearBtn.IsVisible = FilterBox.Text?.Length > 0;
    }
    private void SearchBtn_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Trimming makes "  coffee " equal to an active "coffee" filter, so it clears rather than
        // re-applies.
        var text = FilterBox.Text?.Trim();
        // With an empty box and no active filter, the icon, tooltip and messenger are left
        // untouched.
        if (string.IsNullOrWhiteSpace(text) && _currentFilter is null)
            return; // nothing to do
        if (string.IsNullOrWhiteSpace(text))
        {
            // Empty text with an active filter → clear
            _currentFilter = null;
            _currentSymbol = FluentIcons.Common.Symbol.Filter;
            FilterBox.Text = "";
        }
        else if (text == _currentFilter)
        {
            // Same filter clicked again → clear
            _currentFilter = null;
            _currentSymbol = FluentIcons.Common.Symbol.Filter;
            FilterBox.Text = "";
        }
        else
        {
            // New filter
            _currentFilter = text;
            // Because the box is emptied after every search, a later click with an empty box takes
            // the clear branch, which is what the FilterDismiss icon signals.
            _currentSymbol = FluentIcons.Common.Symbol.FilterDismiss;
        }

        // Always update the button icon + tooltip first, regardless of DataContext
        ((FluentIcons.Avalonia.Fluent.SymbolIcon)SearchBtn.Content!).Symbol = _currentSymbol;
        // After a clear _currentFilter is null, so the tip reads "clear last filter".
        ToolTip.SetTip(SearchBtn, $"Global Search: {_currentFilter ?? "clear last filter"} . If you see no Results, your filter may be invalid!");
        
        // Then send the global text query
        if (DataContext is TransactionListViewModel vm)
            WeakReferenceMessenger.Default.Send(new TransactionQueryMessage(_currentFilter));
        // Emptied on every path, including a new filter, so the box never shows the active search
        // text.
        FilterBox.Text = "";
    }
}
