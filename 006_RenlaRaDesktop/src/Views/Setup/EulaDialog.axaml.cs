using System;
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels;

namespace RenlaRa.Desktop.Views.Setup;

/// <summary>
/// The licence agreement window: shown on first run by App (accept or decline) and from
/// Settings → About (view only). Accept is enabled once the reader has scrolled to the end.
/// </summary>
public partial class EulaDialog : Window
{
    public EulaDialog()
    {
        InitializeComponent();
        PagesScroller.ScrollChanged += (_, _) => UpdateScrolledToBottom();
        PagesScroller.LayoutUpdated += (_, _) => UpdateScrolledToBottom();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is EulaDialogViewModel vm)
        {
            vm.CloseAction = Close;
        }
    }

    protected override async void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        if (DataContext is EulaDialogViewModel vm && vm.PageImages.Count == 0)
        {
            await vm.LoadEulaPdfAsync();
        }
    }

    /// <summary>
    /// The end counts as reached when the last pixel of the pages is in view, which is at once
    /// when the pages fit the window.
    /// </summary>
    private void UpdateScrolledToBottom()
    {
        if (DataContext is not EulaDialogViewModel vm || vm.HasScrolledToBottom)
            return;

        if (PagesScroller.Offset.Y + PagesScroller.Viewport.Height >= PagesScroller.Extent.Height - 2)
        {
            vm.HasScrolledToBottom = true;
        }
    }
}
