/*
 * Connects the Amazon sync page to its AmazonSyncViewModel. When the data context arrives, the
 * view gives the model its window and starts loading orders. On attach, it hands over the window
 * again, listens for keys at window level and adds hover and click behaviour to the trace button.
 * Escape clears the selected order, and Enter in the search box applies filters.
 */
using System;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Amazon;

namespace RenlaRa.Desktop.Views.Amazon;

public partial class AmazonSyncView : UserControl
{
    public AmazonSyncView()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is AmazonSyncViewModel vm)
        {
            vm.TopLevel = TopLevel.GetTopLevel(this);
            // The page loads its orders when its view model arrives; load errors are shown by the
            // view model.
            _ = vm.InitializeAsync();
        }
    }

    protected override async void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        var topLevel = TopLevel.GetTopLevel(this);
        // DataContext may be set before the view is attached, when GetTopLevel returns null, so
        // the view model is handed its window here too.
        if (DataContext is AmazonSyncViewModel vm)
            vm.TopLevel = topLevel;

        // The handler goes on the window rather than this control, so Escape works wherever focus
        // sits.
        if (topLevel != null)
            topLevel.KeyDown += OnTopLevelKeyDown;

        var button = this.GetControl<Button>("TraceButton");
        if (button != null)
        {
            // Hover switches to a brighter blue with a hand cursor; leaving restores the other
            // blue but keeps the cursor.
            button.PointerEntered += (s, ev) =>
            {
                button.Foreground = new SolidColorBrush(Color.FromRgb(33, 150, 243));
                button.Cursor = new Cursor(StandardCursorType.Hand);
            };

            button.PointerExited += (s, ev) =>
            {
                button.Foreground = new SolidColorBrush(Color.FromRgb(63, 127, 191));
            };

            // A click opens the button's context menu, and does nothing if it has none.
            button.Click += (s, ev) =>
            {
                button.ContextMenu?.Open(button);
            };
        }
    }

    private void OnTopLevelKeyDown(object? sender, KeyEventArgs e)
    {
        // Escape is marked handled only when an order is selected, so otherwise other handlers
        // still receive it.
        if (e.Key == Key.Escape && DataContext is AmazonSyncViewModel vm && vm.HasSelectedOrder)
        {
            vm.SelectedOrder = null;
            e.Handled = true;
        }
    }

    private void SearchBox_KeyUp(object? sender, KeyEventArgs e)
    {
        // Only Enter triggers filtering.
        if (e.Key == Key.Enter && DataContext is AmazonSyncViewModel vm)
        {
            vm.ApplyFiltersCommand.Execute(null);
        }
    }
}
