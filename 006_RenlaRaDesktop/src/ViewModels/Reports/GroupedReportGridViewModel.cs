/*
 * Turns an export configuration plus either a grouped node tree or a flat list of rows into the
 * header, row and cell view-models a grouped report grid binds to. It also turns user edits in the
 * embedded column chooser, grouping picker and view-mode commands back into configuration
 * snapshots. Setting Configuration, Groups, Rows or AvailableFields runs Rebuild, which derives
 * the visible columns and stretch column first, then rebuilds the row tree from them and announces
 * every derived property. Group expansion is kept across rebuilds in a dictionary keyed by the
 * chain of group labels. Edits never change Configuration directly: each one is raised through
 * ConfigurationChanged as a cloned configuration, and suppression flags stop rebinding done from
 * code from echoing back.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Export.Models;
using RenlaRa.Desktop.Controls;
using RenlaRa.Desktop.ViewModels.Export;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Backing view-model for <see cref="Controls.GroupedReportGrid"/>.
/// Exposes a flattened, pre-built row tree with indent depth so the
/// grid view never has to navigate nested models.
/// </summary>
public partial class GroupedReportGridViewModel : ObservableObject
{
    // ---------------------------------------------------------------
    // Observables
    // ---------------------------------------------------------------

    [ObservableProperty]
    private ExportConfiguration? _configuration;

    /// <summary>
    /// The root node itself is never shown as a row. Its children become RootRows, or its own Rows
    /// become flat detail rows when it has no children. A root with neither is treated as if it
    /// were absent.
    /// </summary>
    [ObservableProperty]
    private ExportGroupNode? _groups;              // pre-built tree (may be null)

    /// <summary>
    /// Used only when Groups is null or empty; the grand total is then summed from each row's
    /// "Amount" value.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<ExportRow>? _rows;       // flat fallback rows

    [ObservableProperty]
    private IReadOnlyList<ExportFieldDefinition>? _availableFields;

    [ObservableProperty]
    private IReadOnlyList<ExportFieldDefinition>? _availableGroupingFields;

    [ObservableProperty]
    private GroupedReportViewMode _viewMode;

    // ---------------------------------------------------------------
    // Sub-view-models wired into the chooser / picker
    // ---------------------------------------------------------------

    public GroupingFieldPickerViewModel GroupingPicker { get; }

    /// <summary>
    /// Refilled from AvailableFields whenever the fields or Configuration change. Toggling an
    /// item's IsSelected emits a configuration snapshot rather than changing the grid directly.
    /// </summary>
    public ObservableCollection<ColumnSelectionItem> ColumnChooserItems { get; }

    // Flag gets set while we're rebinding controls from the configuration so
    // we don't echo the snapshot back to the host.
    private bool _suppressColumnSelectionNotification;
    /// <summary>
    /// Set while the picker's fields or pool are written from code, so
    /// OnGroupingPickerLevelsChanged ignores the level changes the picker raises in response.
    /// </summary>
    private bool _suppressGroupingNotification;

    /// <summary>
    /// Raised when the embedded controls (column chooser, grouping
    /// picker, view mode) mutate the configuration locally.
    /// </summary>
    public event EventHandler<ExportConfiguration>? ConfigurationChanged;

    // ---------------------------------------------------------------
    // Derived state
    // ---------------------------------------------------------------

    public IReadOnlyList<ExportFieldDefinition> VisibleColumns { get; private set; }
        = Array.Empty<ExportFieldDefinition>();

    /// <summary>
    /// Index into VisibleColumns of the column that takes the flexible width, or -1 when there are
    /// no columns; header cells and detail cells compare their own index against it.
    /// </summary>
    private int _stretchColumnIndex = -1;

    public IReadOnlyList<GroupedReportCellViewModel> HeaderCells { get; private set; }
        = Array.Empty<GroupedReportCellViewModel>();

    public ObservableCollection<GroupedReportRowViewModel> RootRows { get; }
        = new();

    public ObservableCollection<GroupedReportDetailRowViewModel> FlatRows { get; }
        = new();

    /// <summary>
    /// These three are computed from the collections and raise no change notification of their own;
    /// Rebuild announces them after every refill.
    /// </summary>
    public bool HasGroupTree => RootRows.Count > 0;
    public bool HasFlatRows => FlatRows.Count > 0;
    public bool IsEmpty => !HasGroupTree && !HasFlatRows;

    /// <summary>
    /// Both are set only in RebuildRowTree and announced by Rebuild.
    /// </summary>
    public decimal GrandTotal { get; private set; }
    public int GrandCount { get; private set; }

    /// <summary>True when per-group subtotals should be rendered.</summary>
    public bool ShowSubtotals => Configuration?.ShowSubtotals ?? false;

    /// <summary>True when transaction counts should appear on group headers.</summary>
    public bool ShowTransactionCount => Configuration?.ShowTransactionCount ?? false;

    /// <summary>True when a grand-total footer should be rendered.</summary>
    public bool ShowGrandTotalRow => (Configuration?.ShowGrandTotal ?? false) && !IsEmpty;

    public bool IsDetailMode => ViewMode == GroupedReportViewMode.Detail;

    public bool IsSummaryMode =>
        ViewMode is GroupedReportViewMode.Summary or GroupedReportViewMode.SummaryOnly;

    [ObservableProperty]
    private string _emptyStateText = "No data to display.";

    // ---------------------------------------------------------------
    // Construction
    // ---------------------------------------------------------------

    public GroupedReportGridViewModel()
    {
        // The handler is attached before any configuration exists;
        // EmitConfigurationChangedFromPicker returns early while Configuration is null.
        GroupingPicker = new GroupingFieldPickerViewModel();
        GroupingPicker.GroupLevelsChanged += OnGroupingPickerLevelsChanged;
        ColumnChooserItems = new ObservableCollection<ColumnSelectionItem>();
        // Runs with every input null, so all derived lists start empty and IsEmpty is true.
        Rebuild();
    }

    // ---------------------------------------------------------------
    // Commands invoked from the control
    // ---------------------------------------------------------------

    [RelayCommand]
    private void ExpandAll()
    {
        // Setting IsExpanded on each row also records the new state through the handler attached
        // in BuildRow, so the whole tree's state survives the next rebuild.
        foreach (var root in RootRows)
        {
            SetExpandedRecursive(root, true);
        }
    }

    [RelayCommand]
    private void CollapseAll()
    {
        foreach (var root in RootRows)
        {
            SetExpandedRecursive(root, false);
        }
    }

    [RelayCommand]
    private void SetDetailMode() => ViewMode = GroupedReportViewMode.Detail;

    [RelayCommand]
    private void SetSummaryMode() => ViewMode = GroupedReportViewMode.Summary;

    [RelayCommand]
    private void SetSummaryOnlyMode() => ViewMode = GroupedReportViewMode.SummaryOnly;

    [RelayCommand]
    private void ToggleExpand(GroupedReportRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        row.IsExpanded = !row.IsExpanded;
        // FindPath searches RootRows for this exact instance, so a row that is not in the current
        // tree records nothing here.
        RememberExpandState(row);
    }

    // ---------------------------------------------------------------
    // Sub-VM event handlers
    // ---------------------------------------------------------------

    private void OnGroupingPickerLevelsChanged(object? sender, EventArgs e)
    {
        if (_suppressGroupingNotification)
        {
            return;
        }

        EmitConfigurationChangedFromPicker();
    }

    private void RebindColumnChooser()
    {
        // Held for the whole rebind, and the finally block clears it even when the early return is
        // taken.
        _suppressColumnSelectionNotification = true;
        try
        {
            foreach (var item in ColumnChooserItems)
            {
                // Detaching first keeps the removed items from calling back into this view-model
                // if they change later.
                item.PropertyChanged -= OnColumnChooserItemPropertyChanged;
            }

            ColumnChooserItems.Clear();

            if (AvailableFields is null || Configuration is null)
            {
                return;
            }

            // Keys are matched ignoring case, so "amount" in the configuration selects a field
            // keyed "Amount". A null key list leaves every item unselected.
            var visibleSet = new HashSet<string>(
                Configuration.VisibleColumnKeys ?? new List<string>(),
                StringComparer.OrdinalIgnoreCase);

            foreach (var field in AvailableFields)
            {
                var item = new ColumnSelectionItem(field, visibleSet.Contains(field.Key));
                item.PropertyChanged += OnColumnChooserItemPropertyChanged;
                ColumnChooserItems.Add(item);
            }
        }
        finally
        {
            _suppressColumnSelectionNotification = false;
        }
    }

    private void OnColumnChooserItemPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_suppressColumnSelectionNotification)
        {
            return;
        }

        // Other notifications from the item are ignored, so only a selection toggle produces a
        // snapshot.
        if (e.PropertyName != nameof(ColumnSelectionItem.IsSelected))
        {
            return;
        }

        EmitConfigurationChangedFromColumns();
    }

    private void RebindGroupingPickerForConfiguration()
    {
        if (Configuration is null)
        {
            return;
        }

        _suppressGroupingNotification = true;
        try
        {
            var levels = Configuration.GroupLevels ?? new List<ExportGroupLevel>();
            // When the host has supplied no pool, the picker's own current list is used instead.
            var pool = AvailableGroupingFields ?? GroupingPicker.AvailableGroupingFields;

            // Only the first three configured levels are read. A level whose key is missing from
            // the pool resolves to null, and a level that is absent gives a null field with
            // Ascending sort.
            GroupingPicker.GroupLevel1Field = ResolveField(levels, 0, pool);
            GroupingPicker.GroupLevel2Field = ResolveField(levels, 1, pool);
            GroupingPicker.GroupLevel3Field = ResolveField(levels, 2, pool);

            GroupingPicker.GroupLevel1Sort = levels.Count > 0 ? levels[0].SortDirection : SortDirection.Ascending;
            GroupingPicker.GroupLevel2Sort = levels.Count > 1 ? levels[1].SortDirection : SortDirection.Ascending;
            GroupingPicker.GroupLevel3Sort = levels.Count > 2 ? levels[2].SortDirection : SortDirection.Ascending;
        }
        finally
        {
            _suppressGroupingNotification = false;
        }
    }

    private static ExportFieldDefinition? ResolveField(
        IReadOnlyList<ExportGroupLevel> levels,
        int index,
        IReadOnlyList<ExportFieldDefinition> pool)
    {
        // For example, with two configured levels, index 2 returns null without searching the
        // pool.
        if (index >= levels.Count)
        {
            return null;
        }

        var key = levels[index].FieldKey;
        return pool.FirstOrDefault(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));
    }

    // ---------------------------------------------------------------
    // Rebuild pipeline
    // ---------------------------------------------------------------

    private void Rebuild()
    {
        // Columns must be built first, because BuildDetailRow reads VisibleColumns and
        // _stretchColumnIndex to make each row's cells.
        RebuildVisibleColumns();
        RebuildRowTree();

        OnPropertyChanged(nameof(VisibleColumns));
        OnPropertyChanged(nameof(HeaderCells));
        OnPropertyChanged(nameof(HasGroupTree));
        OnPropertyChanged(nameof(HasFlatRows));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(GrandTotal));
        OnPropertyChanged(nameof(GrandCount));
        // The subtotal, count and grand-total flags depend on Configuration and on IsEmpty, either
        // of which may change with any input, so they are announced again on every rebuild.
        OnPropertyChanged(nameof(ShowSubtotals));
        OnPropertyChanged(nameof(ShowTransactionCount));
        OnPropertyChanged(nameof(ShowGrandTotalRow));
    }

    private void RebuildVisibleColumns()
    {
        if (Configuration is null || AvailableFields is null)
        {
            VisibleColumns = Array.Empty<ExportFieldDefinition>();
            HeaderCells = Array.Empty<GroupedReportCellViewModel>();
            _stretchColumnIndex = -1;
            return;
        }

        var visibleKeys = Configuration.VisibleColumnKeys ?? new List<string>();
        // Two field keys that differ only in case make ToDictionary throw here.
        var byKey = AvailableFields.ToDictionary(f => f.Key, StringComparer.OrdinalIgnoreCase);
        // Column order follows VisibleColumnKeys rather than AvailableFields, and keys with no
        // matching field are dropped. For example, keys [Amount, Foo, Date] with fields Date and
        // Amount give [Amount, Date].
        VisibleColumns = visibleKeys
            .Where(byKey.ContainsKey)
            .Select(k => byKey[k])
            .ToList();

        _stretchColumnIndex = ChooseStretchColumnIndex(VisibleColumns);

        HeaderCells = VisibleColumns
            .Select((f, i) => new GroupedReportCellViewModel(f, f.DisplayName, i == _stretchColumnIndex))
            .ToList();
    }

    /// <summary>
    /// Prefers the last text column for the flexible width slot,
    /// falling back to the first column when there are no text columns.
    /// </summary>
    private static int ChooseStretchColumnIndex(IReadOnlyList<ExportFieldDefinition> columns)
    {
        if (columns.Count == 0)
        {
            return -1;
        }

        // Scans from the end so the last text column wins. For [Date, Description (Text), Amount,
        // Memo (Text)] the result is 3; with no text columns it is 0.
        for (var i = columns.Count - 1; i >= 0; i--)
        {
            if (columns[i].Type == ExportFieldType.Text)
            {
                return i;
            }
        }

        return 0;
    }

    private void RebuildRowTree()
    {
        // Must run before the collections are cleared, since it reads IsExpanded from the rows
        // currently in RootRows.
        CaptureExpandState();

        RootRows.Clear();
        FlatRows.Clear();

        if (Configuration is null)
        {
            GrandTotal = 0m;
            GrandCount = 0;
            return;
        }

        // Prefer the pre-built grouped tree if it's been supplied.
        if (Groups is not null && (Groups.Children.Count > 0 || Groups.Rows.Count > 0))
        {
            // If there are child nodes, the caller has pre-built the tree.
            if (Groups.Children.Count > 0)
            {
                // Each top-level child's label starts its own path, and the expand-state
                // dictionary is keyed on that path.
                foreach (var child in Groups.Children)
                {
                    RootRows.Add(BuildRow(child, child.Label));
                }
            }
            else if (Groups.Rows.Count > 0)
            {
                // Only leaf rows with no subgroups — render as flat.
                foreach (var row in Groups.Rows)
                {
                    FlatRows.Add(BuildDetailRow(row, indent: 0));
                }
            }

            // Totals come from the root node as supplied, not from summing rows, in both the
            // nested case and the leaf-only case.
            GrandTotal = Groups.Subtotal;
            GrandCount = Groups.TransactionCount;
            return;
        }

        // Fallback: flat rows
        if (Rows is { Count: 0 } || Rows is null)
        {
            GrandTotal = 0m;
            GrandCount = 0;
            return;
        }

        foreach (var row in Rows)
        {
            FlatRows.Add(BuildDetailRow(row, indent: 0));
        }

        // For example, three rows with Amount 10, -4 and 2.5 give a total of 8.5 and a count of 3.
        GrandTotal = Rows.Sum(r => r.GetValue<decimal>("Amount"));
        GrandCount = Rows.Count;
    }

    private GroupedReportRowViewModel BuildRow(ExportGroupNode node, string path)
    {
        var children = new List<GroupedReportRowViewModel>();
        var leaves = new List<GroupedReportDetailRowViewModel>();

        // A node renders either its child groups or its leaf rows, never both; rows on a node that
        // also has children are not shown.
        if (node.Children.Count > 0)
        {
            foreach (var child in node.Children)
            {
                // Paths join labels with a separator character, so "North" then "Retail" forms one
                // key. Siblings with equal labels share one path and therefore one remembered
                // state.
                children.Add(BuildRow(child, path + "\x1f" + child.Label));
            }
        }
        else
        {
            foreach (var row in node.Rows)
            {
                // Indent grows by 24 per level plus 12, so a leaf under a level-2 node is indented
                // 60.
                leaves.Add(BuildDetailRow(row, indent: (node.Level * 24) + 12));
            }
        }

        var vm = new GroupedReportRowViewModel(node, children, leaves);

        // Respect any previously captured expansion state.
        if (_expandStateByPath.TryGetValue(path, out var expanded))
        {
            vm.IsExpanded = expanded;
        }

        // Keeps the dictionary current whenever the row is expanded or collapsed, whether by
        // ToggleExpand, ExpandAll, CollapseAll or the view.
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(GroupedReportRowViewModel.IsExpanded))
            {
                _expandStateByPath[path] = vm.IsExpanded;
            }
        };

        // Stores the state even for a new path, so its entry exists before the user touches the
        // row.
        _expandStateByPath[path] = vm.IsExpanded;
        return vm;
    }

    private GroupedReportDetailRowViewModel BuildDetailRow(ExportRow row, double indent)
    {
        // Cells follow VisibleColumns order. Each one shows the row's display value for that key
        // and is marked for stretching at the same index as its header.
        var cells = VisibleColumns
            .Select((c, i) => new GroupedReportCellViewModel(c, row.GetDisplayValue(c.Key), i == _stretchColumnIndex))
            .ToList();

        return new GroupedReportDetailRowViewModel(row, cells, indent);
    }

    /// <summary>
    /// Keyed ordinally, unlike column keys, so paths that differ only in case are separate entries.
    /// It is never cleared and outlives each rebuild.
    /// </summary>
    private readonly Dictionary<string, bool> _expandStateByPath = new(StringComparer.Ordinal);

    private void CaptureExpandState()
    {
        foreach (var root in RootRows)
        {
            CaptureExpandStateRecursive(root, root.Label);
        }
    }

    private void CaptureExpandStateRecursive(GroupedReportRowViewModel row, string path)
    {
        // Uses the same path scheme as BuildRow, so the captured keys line up with the ones
        // BuildRow looks up next.
        _expandStateByPath[path] = row.IsExpanded;
        foreach (var child in row.Children)
        {
            CaptureExpandStateRecursive(child, path + "\x1f" + child.Label);
        }
    }

    private static void SetExpandedRecursive(GroupedReportRowViewModel row, bool expanded)
    {
        row.IsExpanded = expanded;
        foreach (var child in row.Children)
        {
            SetExpandedRecursive(child, expanded);
        }
    }

    private void RememberExpandState(GroupedReportRowViewModel row)
    {
        var path = FindPath(row);
        if (path is not null)
        {
            _expandStateByPath[path] = row.IsExpanded;
        }
    }

    /// <summary>
    /// Searches the whole tree by reference and returns null when the row belongs to an earlier,
    /// replaced tree.
    /// </summary>
    private string? FindPath(GroupedReportRowViewModel target)
    {
        foreach (var root in RootRows)
        {
            var match = FindPathRecursive(root, target, root.Label);
            if (match is not null)
            {
                return match;
            }
        }

        return null;
    }

    private static string? FindPathRecursive(
        GroupedReportRowViewModel current,
        GroupedReportRowViewModel target,
        string path)
    {
        if (ReferenceEquals(current, target))
        {
            return path;
        }

        foreach (var child in current.Children)
        {
            var match = FindPathRecursive(child, target, path + "\x1f" + child.Label);
            if (match is not null)
            {
                return match;
            }
        }

        return null;
    }

    // ---------------------------------------------------------------
    // Configuration event emitters
    // ---------------------------------------------------------------

    private void EmitConfigurationChangedFromColumns()
    {
        if (Configuration is null)
        {
            return;
        }

        // The bound Configuration is left unchanged. The grid changes only when the host assigns a
        // new Configuration, which re-runs the rebinds and the rebuild.
        var snapshot = CloneConfiguration(Configuration);
        // Selected keys come out in ColumnChooserItems order, which is AvailableFields order, so
        // any custom order in the old VisibleColumnKeys is not kept.
        snapshot.VisibleColumnKeys = ColumnChooserItems
            .Where(i => i.IsSelected)
            .Select(i => i.Key)
            .ToList();

        RaiseConfigurationChanged(snapshot);
    }

    private void EmitConfigurationChangedFromPicker()
    {
        if (Configuration is null)
        {
            return;
        }

        var snapshot = CloneConfiguration(Configuration);
        snapshot.GroupLevels = GroupingPicker.GroupLevels.ToList();

        RaiseConfigurationChanged(snapshot);
    }

    private void EmitConfigurationChangedFromViewMode()
    {
        if (Configuration is null)
        {
            return;
        }

        var snapshot = CloneConfiguration(Configuration);
        // Detail and Summary both map to false; only SummaryOnly is carried into the snapshot.
        snapshot.SummaryOnly = ViewMode == GroupedReportViewMode.SummaryOnly;

        RaiseConfigurationChanged(snapshot);
    }

    private void RaiseConfigurationChanged(ExportConfiguration snapshot)
    {
        ConfigurationChanged?.Invoke(this, snapshot);
    }

    private static ExportConfiguration CloneConfiguration(ExportConfiguration source)
    {
        // Both lists are copied with ToList, so edits to the snapshot's lists leave the source's
        // lists alone.
        return new ExportConfiguration
        {
            Format = source.Format,
            Orientation = source.Orientation,
            PaperSize = source.PaperSize,
            Margins = source.Margins,
            GroupLevels = source.GroupLevels?.ToList() ?? new List<ExportGroupLevel>(),
            VisibleColumnKeys = source.VisibleColumnKeys?.ToList() ?? new List<string>(),
            ShowSubtotals = source.ShowSubtotals,
            ShowTransactionCount = source.ShowTransactionCount,
            ShowGrandTotal = source.ShowGrandTotal,
            SummaryOnly = source.SummaryOnly,
            UseDebitCreditMode = source.UseDebitCreditMode,
            ShowRunningBalance = source.ShowRunningBalance,
            ResetBalancePerGroup = source.ResetBalancePerGroup
        };
    }

    partial void OnConfigurationChanged(ExportConfiguration? value)
    {
        // Both rebinds run under their suppression flags, so assigning a configuration does not
        // raise ConfigurationChanged from the chooser or the picker.
        RebindColumnChooser();
        RebindGroupingPickerForConfiguration();
        Rebuild();
    }

    /// <summary>
    /// A data change rebuilds columns and rows but leaves the chooser and the picker as they are.
    /// </summary>
    partial void OnGroupsChanged(ExportGroupNode? value) => Rebuild();
    partial void OnRowsChanged(IReadOnlyList<ExportRow>? value) => Rebuild();

    partial void OnAvailableFieldsChanged(IReadOnlyList<ExportFieldDefinition>? value)
    {
        RebindColumnChooser();
        Rebuild();
    }

    partial void OnAvailableGroupingFieldsChanged(IReadOnlyList<ExportFieldDefinition>? value)
    {
        // A null value is replaced with an empty list, so the picker is never given null. The
        // picker's own change event is not sent back as a configuration: the levels are resolved
        // again from Configuration against the new pool instead.
        _suppressGroupingNotification = true;
        try
        {
            GroupingPicker.AvailableGroupingFields = value ?? Array.Empty<ExportFieldDefinition>();
        }
        finally
        {
            _suppressGroupingNotification = false;
        }
        // Runs after the flag is cleared, because the rebind sets and clears the same flag itself.
        RebindGroupingPickerForConfiguration();
    }

    partial void OnViewModeChanged(GroupedReportViewMode value)
    {
        // These computed properties read ViewMode, so they are announced here; the rows themselves
        // are not rebuilt on a mode change.
        OnPropertyChanged(nameof(IsDetailMode));
        OnPropertyChanged(nameof(IsSummaryMode));
        // Fires on any mode change, including one set by the host, as long as a Configuration is
        // bound.
        EmitConfigurationChangedFromViewMode();
    }
}
