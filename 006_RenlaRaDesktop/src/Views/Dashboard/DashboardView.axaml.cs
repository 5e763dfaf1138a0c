using RenlaRa.Desktop.ViewModels.Dashboard;
using Avalonia.Controls;
using Avalonia.Threading;

namespace RenlaRa.Desktop.Views.Dashboard;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
        // Re-apply chart colours when the user toggles light/dark mode.
        // ActualThemeVariantChanged fires after the new theme variant resources are available,
        // whereas RequestedThemeVariantChanged fires before, causing stale colours.
        if (Avalonia.Application.Current is not null)
            Avalonia.Application.Current.ActualThemeVariantChanged += OnThemeChanged;
    }

    private void OnThemeChanged(object? sender, EventArgs e)
    {
        // Posted at Background priority so the reload runs after the theme switch has finished
        // applying; the command's task is discarded, so failures are not observed here.
        Dispatcher.UIThread.Post(() =>
        {
            if (DataContext is DashboardViewModel vm)
                _ = vm.LoadAllDataCommand.ExecuteAsync(null);
        }, DispatcherPriority.Background);
    }

    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        // Application.Current outlives this view, so the handler must be removed here or it keeps
        // the view alive and reloads a detached dashboard.
        if (Avalonia.Application.Current is not null)
            Avalonia.Application.Current.ActualThemeVariantChanged -= OnThemeChanged;
        base.OnDetachedFromVisualTree(e);
    }
}
