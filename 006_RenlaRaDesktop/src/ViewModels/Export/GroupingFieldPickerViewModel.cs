using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Export;

/// <summary>
/// Manages grouping-level field selections for the export dialog.
/// Holds up to 3 nested field drop-downs with filtering so each field is
/// only selectable at one level, and exposes an ordered
/// <see cref="GroupLevels"/> list for the export handler.
/// </summary>
public partial class GroupingFieldPickerViewModel : ObservableObject
{
    /// <summary>
    /// Starts with an empty pool, so each level list holds only the leading null "no grouping"
    /// entry until AvailableGroupingFields is assigned.
    /// </summary>
    public GroupingFieldPickerViewModel() : this([]) { }

    /// <summary>Selected grouping field for the outermost level.</summary>
    [ObservableProperty]
    private ExportFieldDefinition? _groupLevel1Field;

    /// <summary>Selected grouping field for the middle level.</summary>
    [ObservableProperty]
    private ExportFieldDefinition? _groupLevel2Field;

    /// <summary>Selected grouping field for the innermost level.</summary>
    [ObservableProperty]
    private ExportFieldDefinition? _groupLevel3Field;

    /// <summary>Sort direction for the outermost level (ascending or descending).</summary>
    [ObservableProperty]
    private SortDirection _groupLevel1Sort;

    /// <summary>Sort direction for the middle level (ascending or descending).</summary>
    [ObservableProperty]
    private SortDirection _groupLevel2Sort;

    /// <summary>Sort direction for the innermost level (ascending or descending).</summary>
    [ObservableProperty]
    private SortDirection _groupLevel3Sort;

    /// <summary>Human-readable preview of the current grouping hierarchy.</summary>
    [ObservableProperty]
    private string _groupingPreviewText = "No grouping — flat table";

    /// <summary>
    /// Creates a new instance with the given pool of available grouping fields.
    /// </summary>
    /// <param name="availableGroupingFields">
    /// Fields that are eligible for grouping. A null pool is treated as empty.
    /// </param>
    public GroupingFieldPickerViewModel(IReadOnlyList<ExportFieldDefinition> availableGroupingFields)
    {
        // A null pool becomes an empty collection, so BuildLevelFields and FindCurrent never
        // enumerate null.
        _availableGroupingFields = availableGroupingFields ?? [];
        Level1Fields = BuildLevelFields();
        Level2Fields = BuildLevelFields();
        Level3Fields = BuildLevelFields();
    }

    private IReadOnlyList<ExportFieldDefinition> _availableGroupingFields;

    /// <summary>
    /// Fires whenever the grouping configuration changes: a level added,
    /// removed, reassigned to a different field, or its sort direction
    /// changed.
    /// </summary>
    public event System.EventHandler? GroupLevelsChanged;

    /// <summary>
    /// All fields eligible for grouping. When reassigned, the three level
    /// dropdowns rebuild their <see cref="ExportFieldDefinition"/> lists and
    /// any selected field that is no longer in the new pool is cleared back
    /// to null (cascading so a cleared level-1 also clears level-2 and 3
    /// via the standard cascade-clear paths in each level's property setter).
    /// </summary>
    public IReadOnlyList<ExportFieldDefinition> AvailableGroupingFields
    {
        get => _availableGroupingFields;
        set
        {
            _availableGroupingFields = value ?? [];
            _suppressCascadeNotification = true;
            try
            {
                // Clear selections that are no longer eligible. The cascade
                // property setters would clear dependent levels too, but we
                // want to avoid firing three separate GroupLevelsChanged
                // events during the rebuild. Suppress notifications during
                // the re-validation, then fire one event at the end.
                GroupLevel1Field = FindCurrent(_availableGroupingFields, GroupLevel1Field);
                // Each assignment runs the matching On…Changed handler. The flag set above keeps
                // those handlers from raising events.
                GroupLevel2Field = FindCurrent(_availableGroupingFields, GroupLevel2Field);
                GroupLevel3Field = FindCurrent(_availableGroupingFields, GroupLevel3Field);

                // Cascade-clear: if level-1 was cleared, force levels 2 and
                // 3 null. If level-2 was cleared, force level 3 null.
                if (GroupLevel1Field is null) { GroupLevel2Field = null; GroupLevel3Field = null; }
                if (GroupLevel2Field is null) GroupLevel3Field = null;
            }
            finally
            {
                // The finally block resets the flag even if a setter throws, so later edits still
                // raise events.
                _suppressCascadeNotification = false;
            }

            // Lists are rebuilt only after all three selections are settled, so the exclusions use
            // the final choices.
            RebuildAllLevelFields();
            OnPropertyChanged(nameof(AvailableGroupingFields));
            OnPropertyChanged(nameof(IsLevel2Enabled));
            OnPropertyChanged(nameof(IsLevel3Enabled));
            OnPropertyChanged(nameof(GroupLevels));
            UpdateGroupingPreviewText();
            // One event for the whole pool change, raised after the flag is cleared so it is not
            // swallowed.
            RaiseGroupLevelsChanged();
        }
    }

    // -----------------------------------------------------------------
    //  Level field lists — rebuilt whenever a selection changes so the
    //  views can bind to a pre-filtered list. Each list starts with a
    //  null entry that stands for "no grouping at this level".
    // -----------------------------------------------------------------
    public IReadOnlyList<ExportFieldDefinition> Level1Fields { get; private set; } = [];
    public IReadOnlyList<ExportFieldDefinition> Level2Fields { get; private set; } = [];
    public IReadOnlyList<ExportFieldDefinition> Level3Fields { get; private set; } = [];

    /// <summary>
    /// Whether the level-2 dropdown should be enabled. Level 2 is only
    /// enabled when level 1 has a selection.
    /// </summary>
    public bool IsLevel2Enabled => GroupLevel1Field is not null;

    /// <summary>
    /// Whether the level-3 dropdown should be enabled. Level 3 is only
    /// enabled when level 2 has a selection.
    /// </summary>
    public bool IsLevel3Enabled => GroupLevel2Field is not null;

    /// <summary>
    /// All defined sort directions for the UI ComboBox ItemsSource.
    /// </summary>
    public static IReadOnlyList<SortDirection> SortDirectionOptions { get; } =
        [.. Enum.GetValues<SortDirection>()];

    /// <summary>
    /// Builds the ordered grouping-level list for the caller. Returns an
    /// empty list when no level-1 field is selected (flat export).
    /// </summary>
    public IList<ExportGroupLevel> GroupLevels
    {
        get
        {
            var levels = new List<ExportGroupLevel>();
            // Levels are appended outer to inner, so the list order is the nesting order and holds
            // 0 to 3 entries.
            if (GroupLevel1Field is not null)
                levels.Add(new ExportGroupLevel { FieldKey = GroupLevel1Field.Key, SortDirection = GroupLevel1Sort });
            if (GroupLevel2Field is not null)
                levels.Add(new ExportGroupLevel { FieldKey = GroupLevel2Field.Key, SortDirection = GroupLevel2Sort });
            if (GroupLevel3Field is not null)
                levels.Add(new ExportGroupLevel { FieldKey = GroupLevel3Field.Key, SortDirection = GroupLevel3Sort });
            return levels;
        }
    }

    // -----------------------------------------------------------------
    //  Private helpers
    // -----------------------------------------------------------------
    private void RebuildAllLevelFields()
    {
        Level1Fields = BuildLevelFields();
        OnPropertyChanged(nameof(Level1Fields));
        RebuildLevel2Fields();
        RebuildLevel3Fields();
    }

    private void RebuildLevel2Fields()
    {
        var excluded = GroupLevel1Field?.Key;
        Level2Fields = BuildLevelFields(excluded);
        OnPropertyChanged(nameof(Level2Fields));
    }

    private void RebuildLevel3Fields()
    {
        var excluded1 = GroupLevel1Field?.Key;
        var excluded2 = GroupLevel2Field?.Key;
        Level3Fields = BuildLevelFields(excluded1, excluded2);
        OnPropertyChanged(nameof(Level3Fields));
    }

    private IReadOnlyList<ExportFieldDefinition> BuildLevelFields(
        string? excluded1 = null, string? excluded2 = null)
    {
        // The leading null entry is the "no grouping" choice, so every list has pool count + 1
        // items. With 4 fields and level 1 set, Level2Fields holds null plus 3 fields.
        return
        [
            null!,
            .. _availableGroupingFields.Where(f =>
                !string.Equals(f.Key, excluded1, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(f.Key, excluded2, StringComparison.OrdinalIgnoreCase))
        ];
    }

    private void UpdateGroupingPreviewText()
    {
        // With no level-1 field the preview is flat regardless of levels 2 and 3, matching the
        // empty GroupLevels result.
        if (GroupLevel1Field is null)
        {
            GroupingPreviewText = "No grouping — flat table";
            return;
        }

        var parts = new List<string> { GroupLevel1Field.DisplayName };
        if (GroupLevel2Field is not null)
            parts.Add(GroupLevel2Field.DisplayName);
        if (GroupLevel3Field is not null)
            parts.Add(GroupLevel3Field.DisplayName);

        // Example: Account, Month gives "Grouped by: Account → Month".
        GroupingPreviewText = "Grouped by: " + string.Join(" → ", parts);
    }

    /// <summary>
    /// Returns the current value if it is still a member of the new pool,
    /// otherwise falls back to null (which triggers the cascade clear in
    /// each level's property setter).
    /// </summary>
    private static ExportFieldDefinition? FindCurrent(
        IReadOnlyList<ExportFieldDefinition> pool, ExportFieldDefinition? current)
    {
        if (current is null)
            return null;
        // This returns the pool's own instance for the matching key, not the previous object, so
        // selections point at the new pool's definitions.
        return pool.FirstOrDefault(f => string.Equals(f.Key, current.Key, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Fires <see cref="GroupLevelsChanged"/> unless a bulk rebuild is in
    /// progress and we want a single parent event at the end instead.
    /// </summary>
    private void RaiseGroupLevelsChanged()
    {
        if (_suppressCascadeNotification)
            return;
        GroupLevelsChanged?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Suppresses child property-changed events during bulk operations
    /// such as re-validating the three level fields after an
    /// <see cref="AvailableGroupingFields"/> rebuild.
    /// </summary>
    private bool _suppressCascadeNotification;

    // -----------------------------------------------------------------
    //  Partial void handlers — CommunityToolkit.Mvvm source-generates this
    //  method signature for each [ObservableProperty]. When the level-1
    //  field changes we cascade-clear levels 2 and 3 (which in turn
    //  triggers their own setters and cascades to level 3), rebuild the
    //  dependent dropdown lists, update the preview text, and notify the
    //  parent once.
    // -----------------------------------------------------------------
    partial void OnGroupLevel1FieldChanged(ExportFieldDefinition? value)
    {
        // Cascade-clear: if the user deselected level-1, the lower levels
        // are meaningless and must also be cleared so the grouping
        // configuration becomes flat.
        var suppressPrevious = _suppressCascadeNotification;
        // Save the prior flag value because clearing levels 2 and 3 below re-enters
        // OnGroupLevel2FieldChanged. Only the outermost handler restores false and raises, so one
        // change gives one GroupLevelsChanged event.
        _suppressCascadeNotification = true;
        try
        {
            if (value is null || string.Equals(GroupLevel2Field?.Key, value.Key, StringComparison.OrdinalIgnoreCase))
            {
                GroupLevel2Field = null;
                GroupLevel3Field = null;
            }
            else if (string.Equals(GroupLevel3Field?.Key, value.Key, StringComparison.OrdinalIgnoreCase))
            {
                GroupLevel3Field = null;
            }
            // Rebuild even when value is non-null, because the key excluded from levels 2 and 3
            // has changed.
            RebuildLevel2Fields();
            RebuildLevel3Fields();
            UpdateGroupingPreviewText();
            OnPropertyChanged(nameof(IsLevel2Enabled));
            OnPropertyChanged(nameof(IsLevel3Enabled));
            OnPropertyChanged(nameof(GroupLevels));
        }
        finally
        {
            _suppressCascadeNotification = suppressPrevious;
        }
        // This sits outside the try so it runs after the flag is restored. When it is reached
        // during an AvailableGroupingFields rebuild, the flag is still true and nothing is raised.
        RaiseGroupLevelsChanged();
    }

    partial void OnGroupLevel2FieldChanged(ExportFieldDefinition? value)
    {
        // Cascade-clear: if the user deselected level-2, level 3 is
        // meaningless because level 3 depends on level 2.
        var suppressPrevious = _suppressCascadeNotification;
        _suppressCascadeNotification = true;
        try
        {
            if (value is null || string.Equals(GroupLevel3Field?.Key, value.Key, StringComparison.OrdinalIgnoreCase))
            {
                // This assignment re-enters OnGroupLevel3FieldChanged. The flag is already true,
                // so that handler's event is held back.
                GroupLevel3Field = null;
            }
            // Rebuild on every change because level 2's key is one of level 3's exclusions.
            RebuildLevel3Fields();
            UpdateGroupingPreviewText();
            OnPropertyChanged(nameof(IsLevel3Enabled));
            OnPropertyChanged(nameof(GroupLevels));
        }
        finally
        {
            _suppressCascadeNotification = suppressPrevious;
        }
        RaiseGroupLevelsChanged();
    }

    /// <summary>
    /// No level depends on level 3, so nothing is cleared and no suppression is needed.
    /// </summary>
    partial void OnGroupLevel3FieldChanged(ExportFieldDefinition? value)
    {
        UpdateGroupingPreviewText();
        OnPropertyChanged(nameof(GroupLevels));
        RaiseGroupLevelsChanged();
    }

    /// <summary>
    /// A sort change alters only GroupLevels, not which fields are offered, so the level lists are
    /// left untouched.
    /// </summary>
    partial void OnGroupLevel1SortChanged(SortDirection value)
    {
        OnPropertyChanged(nameof(GroupLevels));
        RaiseGroupLevelsChanged();
    }

    partial void OnGroupLevel2SortChanged(SortDirection value)
    {
        OnPropertyChanged(nameof(GroupLevels));
        RaiseGroupLevelsChanged();
    }

    partial void OnGroupLevel3SortChanged(SortDirection value)
    {
        OnPropertyChanged(nameof(GroupLevels));
        RaiseGroupLevelsChanged();
    }
}
