/*
 * Holds a panel's expanded state in an Avalonia styled property, which the click handler flips, so
 * bindings and styles can follow it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Views.Reconciliation.Components;

public partial class ReconciliationChargesPanel : UserControl
{
    /// <summary>
    /// Defaults to false, so the panel starts collapsed.
    /// </summary>
    public static readonly StyledProperty<bool> IsExpandedProperty =
        AvaloniaProperty.Register<ReconciliationChargesPanel, bool>(nameof(IsExpanded), false);

    public bool IsExpanded
    {
        get => GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    public ReconciliationChargesPanel()
    {
        InitializeComponent();
    }

    private void OnToggleClicked(object? sender, RoutedEventArgs e)
    {
        // Goes through the property setter, so the change notifies listeners.
        IsExpanded = !IsExpanded;
    }
}
