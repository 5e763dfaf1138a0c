/*
 * Turns left-button presses on transaction rows into selection calls on the parent reconciliation
 * view model, with Shift meaning a range and Control a toggle. The handler walks up the visual
 * tree from the pressed element, ignores presses inside a check box, and acts only under a border
 * named RowBorder whose data context is a transaction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using RenlaRa.Desktop.ViewModels.Reconciliation;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class ReconciliationTransactionList : UserControl
{
    public ReconciliationTransactionList()
    {
        InitializeComponent();
        // Bubble routing lets presses on any child element of a row reach this handler.
        AddHandler(PointerPressedEvent, OnRowPointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    private void OnRowPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return;

        var src = e.Source as Visual;
        // Returning early leaves the check box to handle its own press without changing the
        // selection.
        if (IsCheckBoxClick(src))
            return;

        var row = FindRowBorder(src);
        if (row?.DataContext is not ReconciliationTransactionViewModel txn
            || DataContext is not ReconciliationViewModel parent)
            return;

        var mods = e.KeyModifiers;
        bool isRange = mods.HasFlag(KeyModifiers.Shift);
        bool isToggle = mods.HasFlag(KeyModifiers.Control);
        parent.HandleRowClick(txn, isRange, isToggle);
        // Marking the press handled stops it bubbling further up.
        e.Handled = true;
    }

    private static bool IsCheckBoxClick(Visual? element)
    {
        for (var el = element; el is not null; el = el.GetVisualParent())
            if (el is CheckBox) return true;
        return false;
    }

    private static Border? FindRowBorder(Visual? element)
    {
        // The nearest enclosing RowBorder wins, since the walk stops at the first match.
        for (var el = element; el is not null; el = el.GetVisualParent())
            if (el is Border { Name: "RowBorder" } b) return b;
        return null;
    }
}
