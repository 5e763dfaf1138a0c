/*
 * Keeps the app shell's view cache in step with navigation by emptying the ViewCache named
 * ViewCacheHost whenever the navigation service raises its cache-clear event. The handler is
 * attached on Loaded and detached on Unloaded.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Shell;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.Views.Shell;

public partial class AppShell : UserControl
{
    private INavigationService? _navigationService;

    public AppShell()
    {
        InitializeComponent();

        this.Loaded += OnLoaded;
        this.Unloaded += OnUnloaded;
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // If the service cannot be resolved, no handler is attached and the cache is never cleared
        // through this path.
        _navigationService = App.GetService<INavigationService>();
        if (_navigationService != null)
        {
            _navigationService.ViewCacheShouldClear += OnViewCacheShouldClear;
        }
    }

    private void OnUnloaded(object? sender, RoutedEventArgs e)
    {
        if (_navigationService != null)
        {
            _navigationService.ViewCacheShouldClear -= OnViewCacheShouldClear;
        }
    }

    private void OnViewCacheShouldClear(object? sender, EventArgs e)
    {
        // A missing ViewCacheHost yields null, so the clear is skipped rather than throwing.
        var cache = this.FindControl<Controls.ViewCache>("ViewCacheHost");
        cache?.ClearCache();
    }
}
