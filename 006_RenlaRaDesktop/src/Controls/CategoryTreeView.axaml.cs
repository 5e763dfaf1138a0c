/*
 * Pointer presses on a Border bound to a CategoryTreeItemViewModel run that item's select command.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Categories;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Reusable category tree view.
/// </summary>
public partial class CategoryTreeView : UserControl
{
    public CategoryTreeView()
    {
        InitializeComponent();
    }

    private void OnCategoryPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses from any other sender or data context are left unhandled.
        if (sender is Border border && border.DataContext is CategoryTreeItemViewModel item)
        {
            item.SelectCommand.Execute(null);
            // Marking the press handled stops it from bubbling, so parent handlers do not also
            // react to it.
            e.Handled = true;
        }
    }
}
