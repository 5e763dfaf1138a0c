using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.VisualTree;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using RenlaRa.Desktop.Models.Subscriptions;
using RenlaRa.Desktop.ViewModels.Subscriptions;

namespace RenlaRa.Desktop.Views.Subscriptions;

public partial class SubscriptionListView : UserControl
{
    private ScrollViewer? _scrollViewer;
    /// <summary>
    /// Starts descending on Status; the first click on Status flips it to ascending, while a first
    /// click on any other column keeps the current direction.
    /// </summary>
    private bool _sortDescending = true;
    private string _currentSortColumn = "Status";

    private static readonly IDataTemplate ColumnHeaderTextTemplate =
        new FuncDataTemplate<CommonColumnsModel>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(nameof(CommonColumnsModel.DisplayName))
        });

    private static readonly ITemplate<Panel?> HorizontalWrapPanelTemplate =
        new FuncTemplate<Panel?>(() => new WrapPanel { Orientation = Orientation.Horizontal });

    public SubscriptionListView()
    {
        InitializeComponent();

        Loaded += (back, b) =>
        {
            _scrollViewer = CompanyList.FindAncestorOfType<ScrollViewer>();
        };

        // The enclosing ScrollViewer is disabled while the pointer is over this view and
        // re-enabled on exit; before Loaded finds it, both handlers do nothing.
        PointerEntered += (back, b) => _scrollViewer?.IsEnabled = false;
        PointerExited += (back, b) => _scrollViewer?.IsEnabled = true;

        DataContextChanged += (back, b) =>
        {
            BuildSortableHeader();
        };
    }

    #region Properties

    public bool IsUserSelected
    {
        get => (bool)GetValue(IsUserSelectedProperty);
        set => SetValue(IsUserSelectedProperty, value);
    }

    public int? SelectedMonth
    {
        get => (int?)GetValue(SelectedMonthProperty);
        set => SetValue(SelectedMonthProperty, value);
    }

    private List<CommonColumnsModel> BuildWeekColumns()
    {
        return new List<CommonColumnsModel>
        {
            new() { Name = "SUN", DisplayName = "SUN", Width = 45, TextAlign = TextAlignment.Center, IsWeekColums = true },
            new() { Name = "MON", DisplayName = "MON", Width = 45, TextAlign = TextAlignment.Center, IsWeekColums = true },
            new() { Name = "TUE", DisplayName = "TUE", Width = 45, TextAlign = TextAlignment.Center, IsWeekColums = true },
            new() { Name = "WED", DisplayName = "WED", Width = 45, TextAlign = TextAlignment.Center, IsWeekColums = true },
            new() { Name = "THU", DisplayName = "THU", Width = 45, TextAlign = TextAlignment.Center, IsWeekColums = true },
            new() { Name = "FRI", DisplayName = "FRI", Width = 45, TextAlign = TextAlignment.Center, IsWeekColums = true },
            new() { Name = "SAT", DisplayName = "SAT", Width = 45, TextAlign = TextAlignment.Center, IsWeekColums = true },
        };
    }

    #endregion

    #region Sortable header

    /// <summary>
    /// Maps the logical column name (the button's Tag) to its header button.
    /// Rebuilt each time DataContext changes.
    /// </summary>
    private Dictionary<string, Button> _headerButtonMap = new(StringComparer.OrdinalIgnoreCase);

    private readonly HashSet<Button> _wiredButtons = new();

    /// <summary>
    /// Finds every Button with a string Tag, maps it by logical name,
    /// wires a Click handler, then applies the initial highlight.
    /// </summary>
    private void BuildSortableHeader()
    {
        // Cleared before the scan so buttons no longer in the logical tree are not restyled.
        _headerButtonMap.Clear();

        var buttons = new List<Button>();
        CollectButtonsWithTag(this, buttons);

        foreach (var btn in buttons)
        {
            if (btn.Tag is not string tag) continue;

            // A later button with the same tag, compared ignoring case, replaces an earlier one in
            // the map, so only the last one found gets highlighted.
            _headerButtonMap[tag] = btn;

            // A button is wired only once across DataContext changes, so repeated rebuilds never
            // stack Click handlers that would flip the direction twice per click.
            if (_wiredButtons.Add(btn))
                btn.Click += (_, _) => OnHeaderSorting(tag);
        }

        ApplySortHighlight(_currentSortColumn);
    }

    /// <summary>
    /// Recursive logical-tree scan — collects every Button that has a string Tag.
    /// </summary>
    private void CollectButtonsWithTag(Control parent, List<Button> results)
    {
        if (parent is Button b && b.Tag is string)
        {
            results.Add(b);
            // Recursion stops at a tagged button, so tagged buttons nested inside its content are
            // never collected.
            return;
        }

        foreach (var child in parent.GetLogicalChildren().OfType<Control>())
            CollectButtonsWithTag(child, results);
    }

    /// <summary>
    /// Flips the direction if the same column is clicked again,
    /// then updates the header highlight.
    /// </summary>
    private void OnHeaderSorting(string logicalName)
    {
        bool sameColumn = string.Equals(logicalName, _currentSortColumn, StringComparison.OrdinalIgnoreCase);

        // Only a repeated click on the active column reverses the direction; switching columns
        // carries the existing direction over.
        if (sameColumn)
            _sortDescending = !_sortDescending;

        _currentSortColumn = logicalName;

        ApplySortHighlight(logicalName);
    }

    /// <summary>
    /// Resets every header button to normal weight, then bolds the active one
    /// and sets its arrow to the current sort direction.
    /// </summary>
    private void ApplySortHighlight(string logicalName)
    {
        foreach (var btn in _headerButtonMap.Values)
        {
            btn.FontWeight = FontWeight.Normal;

            // Inactive headers always show the down arrow, so only the active header's arrow
            // carries meaning.
            if (!string.Equals((string?)btn.Tag, logicalName, StringComparison.OrdinalIgnoreCase))
                TryRestoreIcon(btn, up: false);
        }

        // If no header carries the current column's tag, every header is left normal weight with a
        // down arrow.
        if (_headerButtonMap.TryGetValue(logicalName, out var active))
        {
            active.FontWeight = FontWeight.Bold;
            TryRestoreIcon(active, up: !_sortDescending); // true → ArrowSortUpLines; false → ArrowSortDownLines
        }
    }

    /// <summary>
    /// Swaps the arrow icon inside the header button in place.
    /// </summary>
    private void TryRestoreIcon(Button btn, bool up)
    {
        // The arrow is only updated when the button's content is a Grid holding a FluentIcon; any
        // other layout is left untouched.
        if (btn.Content is not Grid innerWrapper) return;

        var icon = innerWrapper.Children.OfType<FluentIcon>().FirstOrDefault();
        if (icon is null) return;

        icon.Icon = up ? Icon.ArrowSortUpLines : Icon.ArrowSortDownLines;
    }

    #endregion
}
