using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace RenlaRa.Desktop.AvaloniaUi.Views;

public partial class RulesManagerView : UserControl
{
    public RulesManagerView()
    {
        InitializeComponent();
        
        // Attach event handlers from the UI
        TxtCategorySearchBox.GotFocus += TxtCategorySearchBox_GotFocus;
        TxtCategorySearchBox.TextChanged += TxtCategorySearchBox_TextChanged;
    }

    /// <summary>
    /// Posted at background priority so the dropdown opens only after the focus change has finished
    /// processing.
    /// </summary>
    private void TxtCategorySearchBox_GotFocus(object? sender, GotFocusEventArgs e)
    {
        // Fire the open routine after focus is fully settled
        Dispatcher.UIThread.Post(() => 
        {
            OpenDropdown();
        }, DispatcherPriority.Background);
    }

    /// <summary>
    /// Reopens on every keystroke so the filtered list stays visible even after the user closed it.
    /// </summary>
    private void TxtCategorySearchBox_TextChanged(object? sender, EventArgs e)
    {
        // Open instantly as the user starts typing to filter categories
        OpenDropdown();
    }

    /// <summary>
    /// Shared by the focus and text handlers so both open the dropdown the same way.
    /// </summary>
    private void OpenDropdown()
    {
        // Open the dropdown directly via IsDropDownOpen property.
        TxtCategorySearchBox.IsDropDownOpen = true;
    }
}
