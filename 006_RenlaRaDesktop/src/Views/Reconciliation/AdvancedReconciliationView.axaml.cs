/*
 * Lets the user drag a reconciliation row that lacks a statement onto a row that lacks a register
 * entry to request a manual match. A left-button press on a row starts the drag and carries the
 * row object itself. Drag-over events find the row under the pointer, ask the view model whether
 * the pair may match, and highlight it if so. A drop hands both rows to the view model. One field
 * tracks the highlighted row so it can be cleared when the pointer moves on, leaves, drops or the
 * drag ends.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using RenlaRa.Desktop.ViewModels.Reconciliation;

namespace RenlaRa.Desktop.Views.Reconciliation;

public partial class AdvancedReconciliationView : UserControl
{
    /// <summary>
    /// An in-process format carries the row view model object itself rather than serialised data,
    /// so the drag only works within this application.
    /// </summary>
    private static readonly DataFormat<ReconciliationRowViewModel> ReconciliationRowFormat =
        DataFormat.CreateInProcessFormat<ReconciliationRowViewModel>("RenlaRa.ReconciliationRow");
    /// <summary>
    /// At most one row is highlighted at a time; this is that row, or null.
    /// </summary>
    private ReconciliationRowViewModel? _currentDragOverRow;

    public AdvancedReconciliationView()
    {
        InitializeComponent();
        // Tunnel plus bubble lets the view see drag events raised on any child element, such as
        // grid cells, even if a child handles them.
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
    }

    public async void OnRegisterDragStarted(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control control) return;
        if (control.DataContext is not ReconciliationRowViewModel row) return;
        // Only rows missing a statement can be dragged, and only with the left button.
        if (!row.IsStatementMissing) return;
        if (!e.GetCurrentPoint(control).Properties.IsLeftButtonPressed) return;

        var data = new DataTransfer();
        data.Add(DataTransferItem.Create(ReconciliationRowFormat, row));
        await DragDrop.DoDragDropAsync(e, data, DragDropEffects.Link);
        // Runs once the drag finishes, whether it was dropped or cancelled, so no row stays
        // highlighted.
        ClearDragOverState();
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // Starts as None so every early return rejects the drop.
        e.DragEffects = DragDropEffects.None;
        if (e.DataTransfer.TryGetValue(ReconciliationRowFormat) is not ReconciliationRowViewModel source) return;

        var target = FindRowDataContext(e.Source as Visual);
        // When the pointer moves to another row or off all rows, the previous highlight is removed
        // first.
        if (_currentDragOverRow is not null && !ReferenceEquals(_currentDragOverRow, target))
            _currentDragOverRow.IsDragOver = false;

        if (target is null || !target.IsRegisterMissing)
        {
            _currentDragOverRow = null;
            return;
        }

        var vm = DataContext as AdvancedReconciliationViewModel;
        if (vm is not null && vm.CanDropMatch(source, target))
        {
            e.DragEffects = DragDropEffects.Link;
            target.IsDragOver = true;
            _currentDragOverRow = target;
        }
        else
        {
            target.IsDragOver = false;
            _currentDragOverRow = target;
        }
    }

    private void OnDragLeave(object? sender, DragEventArgs e)
    {
        // Leaving toward the same row keeps its highlight; otherwise it is cleared.
        var target = FindRowDataContext(e.Source as Visual);
        if (_currentDragOverRow is not null && !ReferenceEquals(_currentDragOverRow, target))
        {
            _currentDragOverRow.IsDragOver = false;
            _currentDragOverRow = null;
        }
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        var target = FindRowDataContext(e.Source as Visual);
        // Cleared before any checks, so the highlight goes even when the drop is ignored.
        ClearDragOverState();

        if (target is null || !target.IsRegisterMissing) return;
        if (e.DataTransfer.TryGetValue(ReconciliationRowFormat) is not ReconciliationRowViewModel source) return;

        (DataContext as AdvancedReconciliationViewModel)?.TryManualMatchByDrop(source, target);
    }

    private void ClearDragOverState()
    {
        if (_currentDragOverRow is not null)
        {
            _currentDragOverRow.IsDragOver = false;
            _currentDragOverRow = null;
        }
    }

    /// <summary>
    /// Walks the visual tree upward from the element under the pointer until it
    /// finds a Control whose DataContext is a ReconciliationRowViewModel.
    /// Robust against whatever element the DataGrid delivers drag events to.
    /// </summary>
    private static ReconciliationRowViewModel? FindRowDataContext(Visual? visual)
    {
        // Reaching the root without a row yields null.
        while (visual is not null)
        {
            if (visual is Control control && control.DataContext is ReconciliationRowViewModel row)
                return row;
            visual = visual.GetVisualParent();
        }
        return null;
    }
}
