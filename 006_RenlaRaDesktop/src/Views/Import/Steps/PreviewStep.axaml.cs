using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Import;

namespace RenlaRa.Desktop.Views.Import.Steps;

/// <summary>Import wizard step — preview.</summary>
public partial class PreviewStep : UserControl
{
    public PreviewStep()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Hook keyboard shortcut: Space to toggle row selection
        TransactionGrid.KeyDown += OnDataGridKeyDown;
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        // Detach on unload so a control loaded again does not carry two handlers, which would
        // toggle the row twice per Space press and leave it unchanged.
        TransactionGrid.KeyDown -= OnDataGridKeyDown;
    }

    /// <summary>
    /// Space toggles the currently-highlighted grid row (SelectedItem),
    /// giving the keyboard user a way to un-import a single
    /// row without reaching for the mouse.
    /// </summary>
    private void OnDataGridKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Space)
        {
            // Read the grid from sender rather than the field.
            var grid = sender as DataGrid;
            if (grid?.SelectedItem is ImportPreviewRowViewModel row)
            {
                if (DataContext is PreviewStepViewModel vm)
                {
                    vm.ToggleSelectedRow(row);
                    // Mark handled only after a toggle, so Space with no row highlighted or no
                    // preview view model still reaches the grid's own handling.
                    e.Handled = true;
                }
            }
        }
    }
}
