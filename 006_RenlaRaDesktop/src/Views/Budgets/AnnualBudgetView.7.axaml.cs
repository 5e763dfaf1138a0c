/*
 * Code-behind for an Avalonia user control that plans an annual budget. It wires the comparison
 * panel's selection, hover and resize events to refresh calls, and creates a spreadsheet view the
 * first time the control loads. It also builds inline checkbox, edit and delete controls whose
 * commands come from the AnnualBudgetViewModel in DataContext. Changes to five view-model
 * properties refresh the contribution comparison. Filter buttons toggle a view-model flag and a
 * panel together, and export writes view-model spreadsheet data to a user-chosen .xlsx file, then
 * reports the outcome in a dialog.
 */
using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using RenlaRa.Application.Interfaces;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Budgets;

namespace RenlaRa.Desktop.Views.Budgets;

/// <summary>
/// Annual budget planner with a spreadsheet host, contribution comparison,
/// name/type/category filters, spreadsheet export, and inline edit/delete per row.
/// </summary>
public partial class AnnualBudgetView : UserControl
{
    // ═══════════════════════════════════════════════════════════════════════
    // Constructor
    // ═══════════════════════════════════════════════════════════════════════

    public AnnualBudgetView()
    {
        // Must run first, because the named columns and panels used below are only assigned by it.
        InitializeComponent();

        // Wire up inline action buttons (selection, edit, delete)
        SelectCheckBoxInlineColumn.Header = BuildHeaderCheckBox();
        // The template lambdas run once per cell and read DataContext at that moment, so cells
        // built while DataContext is not an AnnualBudgetViewModel get a null command.
        EditBudgetInlineColumn.CellTemplate = BuildEditCellTemplate();
        DeleteBudgetInlineColumn.CellTemplate = BuildDeleteCellTemplate();

        // Compare panel wiring
        CompareManagerList.SelectionChanged += (_, _) => UpdateCompareStatsForSelectedManagers();
        CompareProgressPanel.Loaded += OnCompareProgressPanelLoaded;
        CompareProgressPanel.SizeChanged += OnCompareProgressPanelSizeChanged;
        GoalColumnsPanel.ColumnHoverChanged += (_, _) => UpdateCompareProgressVisual();
        HoverBudgetSelector.SelectedItemChanged += (_, _) =>
        {
            UpdateCompareStatsForSelectedManagers();
            UpdateCompareProgressVisual();
        };
        // The progress bar is laid out again whenever the percent text loads or resizes, since
        // LayoutCompareProgressBar is driven by that text's layout events.
        CompareProgressPercentText.Loaded += (_, _) => LayoutCompareProgressBar();
        CompareProgressPercentText.SizeChanged += (_, _) => LayoutCompareProgressBar();
        // Tunnel routing with handledEventsToo set lets this control see pointer moves before its
        // children and even after a child marks them handled, so the handler covers the whole
        // control.
        AddHandler(PointerMovedEvent, OnCompareProgressZonePointerMoved, RoutingStrategies.Tunnel, true);
        // Leaving the control clears GoalColumnsPanel's hover, so no column stays highlighted once
        // the pointer is outside.
        PointerExited += (_, _) => GoalColumnsPanel.ClearExternalHover();

        // Click-away to deselect specific budget
        AddHandler(PointerPressedEvent, OnUserControlPointerPressed, RoutingStrategies.Tunnel, handledEventsToo: true);

        // The override further down calls base.OnDataContextChanged, which raises this event, so
        // both handlers run on each DataContext change.
        DataContextChanged += OnDataContextChanged;
    }

    // ═══════════════════════════════════════════════════════════════════════
    // DataContext lifecycle
    // ═══════════════════════════════════════════════════════════════════════

    private void OnDataContextChanged(object? sender, System.EventArgs e)
    {
        // The handler only continues when the sender is this view and it currently holds an
        // AnnualBudgetViewModel.
        if (sender is not AnnualBudgetView { DataContext: AnnualBudgetViewModel })
            return;

        // Re-subscribe property changed
        if (DataContext is AnnualBudgetViewModel newVm)
            newVm.PropertyChanged += OnViewModelPropertyChanged;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only events raised by an AnnualBudgetViewModel are handled, because the refresh call
        // needs the typed view model.
        if (sender is not AnnualBudgetViewModel viewModel)
            return;

        // Opening or closing the summary and totals panels returns early, so it never triggers a
        // comparison refresh.
        if (e.PropertyName is nameof(AnnualBudgetViewModel.IsManagerSummaryOpen) or nameof(AnnualBudgetViewModel.IsAnnualTotalsOpen))
            return;

        // Only these five properties refresh the comparison; any other property name falls through
        // with no effect.
        switch (e.PropertyName)
        {
            case nameof(AnnualBudgetViewModel.ManagerContributionComparisonLegend):
            case nameof(AnnualBudgetViewModel.AnnualBudgetAssumptionsSummary):
            case nameof(AnnualBudgetViewModel.AnnualBudgetAssumptionsDetail):
            case nameof(AnnualBudgetViewModel.ExpectedIncomeStartDate):
            case nameof(AnnualBudgetViewModel.DecemberRefillPercent):
                RefreshManagerContributionComparison(viewModel);
                break;
        }
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // The spreadsheet view is created only once. Its DataContext is copied when it is created,
        // and later loads keep the existing instance.
        if (SpreadsheetHost.Content is null)
        {
            SpreadsheetHost.Content = new BudgetSpreadsheetView
            {
                DataContext = DataContext
            };
        }

        // Forces a redraw of the progress panel after the control loads.
        CompareProgressPanel.InvalidateVisual();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // The header checkbox takes its command when it is built, so it is rebuilt for each new
        // DataContext and starts unchecked again.
        SelectCheckBoxInlineColumn.Header = BuildHeaderCheckBox();

        if (DataContext is AnnualBudgetViewModel viewModel)
        {
            // Removing the handler before adding it keeps a repeated change on the same view model
            // from stacking a second handler at this point.
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    // ═══════════════════════════════════════════════════════════════════════
    // Name / Type / Category dropdown toggles
    // ═══════════════════════════════════════════════════════════════════════

    private void ToggleNameDropDown_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not AnnualBudgetViewModel viewModel || NameDropDownPanel is null)
            return;

        // The new state comes from the view-model flag, not from the panel, and the panel's
        // visibility is then set to match.
        var willOpen = !viewModel.IsNameDropDownOpen;
        viewModel.IsNameDropDownOpen = willOpen;
        NameDropDownPanel.IsVisible = willOpen;

        // Only closing runs a command; opening just shows the panel.
        if (!willOpen)
            viewModel.CloseNameDropDownCommand.Execute(null);
    }

    private void ToggleTypeDropDown_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not AnnualBudgetViewModel viewModel || TypeDropDownPanel is null)
            return;

        var willOpen = !viewModel.IsTypeDropDownOpen;
        viewModel.IsTypeDropDownOpen = willOpen;
        TypeDropDownPanel.IsVisible = willOpen;

        if (!willOpen)
            viewModel.CloseTypeDropDownCommand.Execute(null);
    }

    private void ToggleCategoryDropDown_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not AnnualBudgetViewModel viewModel || CategoryDropDownPanel is null)
            return;

        var willOpen = !viewModel.IsCategoryDropDownOpen;
        viewModel.IsCategoryDropDownOpen = willOpen;
        CategoryDropDownPanel.IsVisible = willOpen;

        // Closing the category list applies the chosen categories instead of running a close
        // command.
        if (!willOpen)
            viewModel.ApplyCategorySelectionCommand.Execute(null);
    }

    // ═══════════════════════════════════════════════════════════════════════
    // Export
    // ═══════════════════════════════════════════════════════════════════════

    private async void ExportSpreadsheet_Click(object? sender, RoutedEventArgs e)
    {
        // A Window is needed for its StorageProvider and as the dialog owner; without one, export
        // does nothing.
        if (DataContext is not AnnualBudgetViewModel viewModel
            || TopLevel.GetTopLevel(this) is not Window window)
        {
            return;
        }

        var budgetType = viewModel.SelectedBudgetType;
        var safeTypeName = BudgetSpreadsheetExporter.SafeFileName(budgetType.Name);
        // A type name that sanitizes to blank or whitespace falls back to "Budget", which gives
        // "Budget.xlsx".
        var suggestedFileName = string.IsNullOrWhiteSpace(safeTypeName)
            ? "Budget"
            : safeTypeName;
        var file = await window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export Budget Spreadsheet",
            ShowOverwritePrompt = true,
            SuggestedFileName = $"{suggestedFileName}.xlsx",
            DefaultExtension = ".xlsx",
            FileTypeChoices =
            [
                new FilePickerFileType("Excel Workbook") { Patterns = ["*.xlsx"] }
            ]
        });

        // A null result means the user cancelled the picker.
        if (file is null)
            return;

        // TryGetLocalPath yields null for storage items without a file-system path. The workbook
        // writer takes a path, so a message is shown through BudgetTermResult instead.
        var filePath = file.TryGetLocalPath();
        if (string.IsNullOrWhiteSpace(filePath))
        {
            viewModel.BudgetTermResult = "This platform did not provide a local export path.";
            return;
        }

        // Expense categories are included, and the paid sums from the goal columns are passed
        // along with them.
        var spreadsheet = viewModel.GenerateVisualizerSpreadsheetData(
            includeExpenseCategories: true, GoalColumnPaidSums());
        var exportResult = BudgetSpreadsheetExporter.CreateWorkbook(filePath, spreadsheet);

        // The dialog shows the exporter's message, prefixed with "Export failed: " when Succeeded
        // is false.
        var response = await Views.Dialogs.InfoDialog.ShowInfoAsync(
            window,
            exportResult.Succeeded ? exportResult.Message : $"Export failed: {exportResult.Message}",
            Views.Dialogs.InfoDialog.DialogTitles.Export);
        // BudgetTermResult is updated only when the dialog returns true.
        if (response)
            viewModel.BudgetTermResult = exportResult.Message;
    }

    // ═══════════════════════════════════════════════════════════════════════
    // Inline row/cell template builders
    // ═══════════════════════════════════════════════════════════════════════

    private Control BuildHeaderCheckBox() => new CheckBox
    {
        IsChecked = false,
        Command = DataContext is AnnualBudgetViewModel vm
            ? vm.ToggleSelectAllItemsCommand
            : null
    };

    /// <summary>
    /// Each edit button gets EditWeekItemCommand from the view model that is current when the cell
    /// is built.
    /// </summary>
    private IDataTemplate BuildEditCellTemplate() => new FuncDataTemplate<object>((_, _) => new Button
    {
        Content = "✎",
        Padding = new Avalonia.Thickness(4, 2),
        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
        Command = DataContext is AnnualBudgetViewModel vm
            ? vm.EditWeekItemCommand
            : null
    });

    /// <summary>
    /// Each delete button binds RemoveWeekItemCommand in the same way and uses a red foreground to
    /// set it apart from the edit button.
    /// </summary>
    private IDataTemplate BuildDeleteCellTemplate() => new FuncDataTemplate<object>((_, _) => new Button
    {
        Content = "✕",
        Padding = new Avalonia.Thickness(4, 2),
        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
        Command = DataContext is AnnualBudgetViewModel vm
            ? vm.RemoveWeekItemCommand
            : null,
        Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#C0392B")),
    });
}
