/*
 * Backs a three-step export dialog: step 1 sets the format and page layout, step 2 the grouping
 * levels, and step 3 the columns and totals. The grouping state lives in a
 * GroupingFieldPickerViewModel, which this class re-exposes through pass-through properties. When
 * the picker raises GroupLevelsChanged, this class re-announces every dependent property and hides
 * any column whose key is used for grouping. CurrentStep drives the step flags, the title, the
 * summary text and whether Next and Previous can run. Export stores an ExportConfiguration in
 * Result, and Cancel resets Result to null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Export.Interfaces;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Export;

public partial class CustomExportDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Computed from SelectedFormat, so it is raised by hand in OnSelectedFormatChanged.
    /// </summary>
    public bool IsPdfSettingsVisible => SelectedFormat == ExportFormat.Pdf;

    [ObservableProperty]
    private ExportFormat _selectedFormat;

    public static IReadOnlyList<ExportFormat> FormatOptions { get; } =
        Enum.GetValues<ExportFormat>().ToList();

    public IReadOnlyList<ExportFieldDefinition> GroupingFields { get; }

    public GroupingFieldPickerViewModel GroupingPicker { get; }

    public IReadOnlyList<ExportFieldDefinition> Level1Fields => GroupingPicker.Level1Fields;

    public IReadOnlyList<ExportFieldDefinition> Level2Fields => GroupingPicker.Level2Fields;

    public IReadOnlyList<ExportFieldDefinition> Level3Fields => GroupingPicker.Level3Fields;

    /// <summary>
    /// These setters only write into the picker and raise no notification themselves. The bound UI
    /// hears of the change only through the picker's GroupLevelsChanged event, which is handled in
    /// OnGroupingPickerLevelsChanged.
    /// </summary>
    public ExportFieldDefinition? GroupLevel1Field
    {
        get => GroupingPicker.GroupLevel1Field;
        set => GroupingPicker.GroupLevel1Field = value;
    }

    public ExportFieldDefinition? GroupLevel2Field
    {
        get => GroupingPicker.GroupLevel2Field;
        set => GroupingPicker.GroupLevel2Field = value;
    }

    public ExportFieldDefinition? GroupLevel3Field
    {
        get => GroupingPicker.GroupLevel3Field;
        set => GroupingPicker.GroupLevel3Field = value;
    }

    public SortDirection GroupLevel1Sort
    {
        get => GroupingPicker.GroupLevel1Sort;
        set => GroupingPicker.GroupLevel1Sort = value;
    }

    public SortDirection GroupLevel2Sort
    {
        get => GroupingPicker.GroupLevel2Sort;
        set => GroupingPicker.GroupLevel2Sort = value;
    }

    public SortDirection GroupLevel3Sort
    {
        get => GroupingPicker.GroupLevel3Sort;
        set => GroupingPicker.GroupLevel3Sort = value;
    }

    public bool IsLevel2Enabled => GroupingPicker.IsLevel2Enabled;

    public bool IsLevel3Enabled => GroupingPicker.IsLevel3Enabled;

    public string GroupingPreviewText => GroupingPicker.GroupingPreviewText;

    public static IReadOnlyList<ExportPageOrientation> OrientationOptions { get; } =
        Enum.GetValues<ExportPageOrientation>().ToList();

    public static IReadOnlyList<ExportPaperSize> PaperSizeOptions { get; } =
        Enum.GetValues<ExportPaperSize>().ToList();

    public static IReadOnlyList<ExportPageMargins> MarginsOptions { get; } =
        Enum.GetValues<ExportPageMargins>().ToList();

    public static IReadOnlyList<SortDirection> SortDirectionOptions { get; } =
        Enum.GetValues<SortDirection>().ToList();

    /// <summary>
    /// Orientation starts as Landscape, while PaperSize and Margins start at their enums' default
    /// values.
    /// </summary>
    [ObservableProperty]
    private ExportPageOrientation _orientation = ExportPageOrientation.Landscape;

    [ObservableProperty]
    private ExportPaperSize _paperSize;

    [ObservableProperty]
    private ExportPageMargins _margins;

    [ObservableProperty]
    private bool _showSubtotals = true;

    [ObservableProperty]
    private bool _showTransactionCount = true;

    [ObservableProperty]
    private bool _showGrandTotal = true;

    [ObservableProperty]
    private bool _summaryOnly;

    [ObservableProperty]
    private bool _useDebitCreditMode;

    [ObservableProperty]
    private bool _showRunningBalance;

    [ObservableProperty]
    private bool _resetBalancePerGroup;

    /// <summary>
    /// Depends on both ShowRunningBalance and the first grouping level, so it is raised from
    /// OnShowRunningBalanceChanged and from the picker's levels handler.
    /// </summary>
    public bool IsResetBalanceVisible => ShowRunningBalance && GroupLevel1Field is not null;

    public System.Collections.ObjectModel.ObservableCollection<ColumnSelectionItem> Columns { get; }

    partial void OnSelectedFormatChanged(ExportFormat value)
    {
        OnPropertyChanged(nameof(IsPdfSettingsVisible));
    }

    partial void OnShowRunningBalanceChanged(bool value)
    {
        OnPropertyChanged(nameof(IsResetBalanceVisible));
    }

    /// <summary>
    /// Keys are matched case-insensitively, so grouping by a field with key "Category" hides a
    /// column keyed "category". Every other column is set back to visible, which means removing a
    /// grouping level restores its column. IsSelected is never touched here.
    /// </summary>
    private void UpdateColumnVisibility()
    {
        var groupingKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (GroupLevel1Field is not null)
        {
            groupingKeys.Add(GroupLevel1Field.Key);
        }

        if (GroupLevel2Field is not null)
        {
            groupingKeys.Add(GroupLevel2Field.Key);
        }

        if (GroupLevel3Field is not null)
        {
            groupingKeys.Add(GroupLevel3Field.Key);
        }

        foreach (var column in Columns)
        {
            column.IsVisible = !groupingKeys.Contains(column.Key);
        }
    }

    /// <summary>
    /// The wrapper properties have no backing fields of their own, so every one of them, plus the
    /// derived preview, reset-balance and summary text, must be raised here or bindings keep
    /// showing stale values. Column visibility is recomputed last.
    /// </summary>
    private void OnGroupingPickerLevelsChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(GroupLevel1Field));
        OnPropertyChanged(nameof(GroupLevel2Field));
        OnPropertyChanged(nameof(GroupLevel3Field));
        OnPropertyChanged(nameof(GroupLevel1Sort));
        OnPropertyChanged(nameof(GroupLevel2Sort));
        OnPropertyChanged(nameof(GroupLevel3Sort));
        OnPropertyChanged(nameof(IsLevel2Enabled));
        OnPropertyChanged(nameof(IsLevel3Enabled));
        OnPropertyChanged(nameof(Level1Fields));
        OnPropertyChanged(nameof(Level2Fields));
        OnPropertyChanged(nameof(Level3Fields));
        OnPropertyChanged(nameof(GroupingPreviewText));
        OnPropertyChanged(nameof(IsResetBalanceVisible));
        OnPropertyChanged(nameof(StepSummaryText));
        UpdateColumnVisibility();
    }

    /// <summary>
    /// Only the preview text is forwarded from ordinary property changes; the other picker values
    /// reach the UI through GroupLevelsChanged alone.
    /// </summary>
    private void OnGroupingPickerPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(GroupingPicker.GroupingPreviewText))
        {
            OnPropertyChanged(nameof(GroupingPreviewText));
        }
    }

    [ObservableProperty]
    private int _currentStep = 1;

    /// <summary>
    /// Steps run from 1 to 3, and these bounds must match the checks in Next, Previous and
    /// StepTitle.
    /// </summary>
    public bool CanGoNext => CurrentStep < 3;
    public bool CanGoPrevious => CurrentStep > 1;
    public bool IsLastStep => CurrentStep == 3;
    public bool IsStep1Visible => CurrentStep == 1;
    public bool IsStep2Visible => CurrentStep == 2;
    public bool IsStep3Visible => CurrentStep == 3;
    public string StepTitle => CurrentStep switch
    {
        1 => "Step 1 of 3 — Format",
        2 => "Step 2 of 3 — Grouping",
        3 => "Step 3 of 3 — Columns & Totals",
        _ => ""
    };
    public string StepSummaryText => BuildStepSummary();

    /// <summary>
    /// Each step adds what was chosen on the steps before it. With TransactionCount 1234, step 1
    /// gives "1,234 transactions" (the separator depends on culture) and step 2 gives "Pdf
    /// Landscape | 1,234 transactions". At step 3 only a null level 1 yields "No grouping";
    /// otherwise null levels are dropped, so levels 1 and 3 set gives "A → C".
    /// </summary>
    private string BuildStepSummary()
    {
        var txCount = $"{TransactionCount:N0} transactions";

        if (CurrentStep == 1)
            return txCount;

        var formatSummary = $"{SelectedFormat} {Orientation}";

        if (CurrentStep == 2)
            return $"{formatSummary} | {txCount}";

        var groupSummary = GroupLevel1Field is null
            ? "No grouping"
            : string.Join(" → ", new[] { GroupLevel1Field, GroupLevel2Field, GroupLevel3Field }
                .Where(f => f is not null)
                .Select(f => f!.DisplayName));

        return $"{formatSummary} | {groupSummary} | {txCount}";
    }

    [ObservableProperty]
    private int _transactionCount;

    /// <summary>
    /// The CanExecute gate already blocks running past step 3; the inner check also bounds direct
    /// calls.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoNext))]
    private void Next()
    {
        if (CurrentStep < 3)
            CurrentStep++;
    }

    [RelayCommand(CanExecute = nameof(CanGoPrevious))]
    private void Previous()
    {
        if (CurrentStep > 1)
            CurrentStep--;
    }

    /// <summary>
    /// CanGoNext and CanGoPrevious are computed properties, so the commands must be told to
    /// re-query them or their enabled state would stay as it was at the first step.
    /// </summary>
    partial void OnCurrentStepChanged(int value)
    {
        OnPropertyChanged(nameof(CanGoNext));
        OnPropertyChanged(nameof(CanGoPrevious));
        OnPropertyChanged(nameof(IsLastStep));
        OnPropertyChanged(nameof(IsStep1Visible));
        OnPropertyChanged(nameof(IsStep2Visible));
        OnPropertyChanged(nameof(IsStep3Visible));
        OnPropertyChanged(nameof(StepTitle));
        OnPropertyChanged(nameof(StepSummaryText));
        NextCommand.NotifyCanExecuteChanged();
        PreviousCommand.NotifyCanExecuteChanged();
    }

    public ExportConfiguration? Result { get; private set; }

    /// <summary>
    /// A column starts selected when its key appears in DefaultVisibleFields. Handlers are attached
    /// after the picker is built, so nothing picked before construction would trigger them.
    /// </summary>
    public CustomExportDialogViewModel(IExportDataSource dataSource, int transactionCount = 0)
    {
        TransactionCount = transactionCount;
        GroupingFields = dataSource.AvailableGroupingFields;

        var defaultKeys = dataSource.DefaultVisibleFields.Select(f => f.Key).ToHashSet();
        Columns = new System.Collections.ObjectModel.ObservableCollection<ColumnSelectionItem>(
            dataSource.AvailableFields.Select(f => new ColumnSelectionItem(f, defaultKeys.Contains(f.Key))));

        GroupingPicker = new GroupingFieldPickerViewModel(GroupingFields);
        GroupingPicker.GroupLevelsChanged += OnGroupingPickerLevelsChanged;
        GroupingPicker.PropertyChanged += OnGroupingPickerPropertyChanged;
    }

    [RelayCommand]
    private void Export()
    {
        // When no column is both selected and visible, the method returns silently and Result
        // keeps its earlier value.
        var selectedVisibleCount = Columns.Where(c => c.IsSelected && c.IsVisible).ToList().Count;
        if (selectedVisibleCount == 0)
        {
            return;
        }

        Result = BuildConfiguration();
    }

    [RelayCommand]
    private void Cancel()
    {
        Result = null;
    }

    /// <summary>
    /// Public and unguarded, so callers can build a configuration without the non-empty column
    /// check in Export. VisibleColumnKeys filters on IsSelected only, so a selected column hidden
    /// by grouping is still included. Both lists are copied with ToList, so later edits in the
    /// dialog do not change the returned configuration.
    /// </summary>
    public ExportConfiguration BuildConfiguration()
    {
        var groupLevels = GroupingPicker.GroupLevels.ToList();

        var visibleKeys = Columns
            .Where(c => c.IsSelected)
            .Select(c => c.Key)
            .ToList();

        return new ExportConfiguration
        {
            Format = SelectedFormat,
            Orientation = Orientation,
            PaperSize = PaperSize,
            Margins = Margins,
            GroupLevels = groupLevels,
            VisibleColumnKeys = visibleKeys,
            ShowSubtotals = ShowSubtotals,
            ShowTransactionCount = ShowTransactionCount,
            ShowGrandTotal = ShowGrandTotal,
            SummaryOnly = SummaryOnly,
            UseDebitCreditMode = UseDebitCreditMode,
            ShowRunningBalance = ShowRunningBalance,
            ResetBalancePerGroup = ResetBalancePerGroup
        };
    }
}
