using RenlaRa.Desktop.Models;
using RenlaRa.Desktop.ViewModels;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Implemented by view models that react to navigation.
/// </summary>
public interface INavigationAware
{
    /// <summary>
    /// Called when navigating to this view.
    /// </summary>
    /// <param name="parameter">Optional navigation parameter.</param>
    void OnNavigatedTo(object? parameter);

    /// <summary>
    /// Called when navigating away from this view.
    /// Use to clean up resources such as subscriptions and timers.
    /// </summary>
    void OnNavigatedFrom();
}

/// <summary>
/// Service for navigating between views/screens in the application.
/// </summary>
public interface INavigationService
{
    /// <summary>
    /// Gets the current view model being displayed.
    /// </summary>
    ViewModelBase? CurrentViewModel { get; }

    /// <summary>
    /// Navigates to a view by its view model type.
    /// </summary>
    /// <typeparam name="TViewModel">The view model type to navigate to.</typeparam>
    /// <param name="parameter">Optional navigation parameter.</param>
    void NavigateTo<TViewModel>(object? parameter = null) where TViewModel : ViewModelBase;

    /// <summary>
    /// Navigates to a view by its view model type.
    /// </summary>
    /// <param name="viewModelType">The view model type to navigate to.</param>
    /// <param name="parameter">Optional navigation parameter.</param>
    void NavigateTo(Type viewModelType, object? parameter = null);

    /// <summary>
    /// Navigates to a view by its view name (e.g., "Accounts", "Reports").
    /// </summary>
    /// <param name="viewName">The view name.</param>
    /// <param name="parameter">Optional navigation parameter.</param>
    void NavigateTo(string viewName, object? parameter = null);

    /// <summary>
    /// Gets whether back navigation is possible (has history).
    /// </summary>
    bool CanGoBack { get; }

    /// <summary>
    /// When true, navigation is locked and all navigation attempts are blocked.
    /// </summary>
    bool IsNavigationLocked { get; }

    /// <summary>
    /// Navigates back in history.
    /// </summary>
    void GoBack();

    /// <summary>
    /// Gets whether forward navigation is possible (user has gone back).
    /// </summary>
    bool CanGoForward { get; }

    /// <summary>
    /// Navigates forward in history.
    /// </summary>
    void GoForward();

    /// <summary>
    /// Gets the current breadcrumb trail for display.
    /// </summary>
    IReadOnlyList<Type> BreadcrumbTrail { get; }

    /// <summary>
    /// Gets the display name for a view model type.
    /// </summary>
    string GetDisplayName(Type viewModelType);

    /// <summary>
    /// Event raised when navigation occurs.
    /// </summary>
    event EventHandler<NavigationEventArgs>? Navigated;

    /// <summary>Event raised when the navigation lock state changes.</summary>
    event EventHandler<EventArgs>? NavigationLockChanged;

    /// <summary>
    /// Clears cached views and view models for a specific type.
    /// Use when data needs to be reloaded fresh from the database.
    /// </summary>
    /// <typeparam name="TViewModel">The view model type to remove from cache.</typeparam>
    void ClearCache<TViewModel>() where TViewModel : ViewModelBase;

    /// <summary>
    /// Clears all cached views and view models.
    /// Use when switching files or doing a full app refresh.
    /// </summary>
    void ClearAllCaches();

    /// <summary>
    /// Raised when cached views should be cleared.
    /// </summary>
    event EventHandler? ViewCacheShouldClear;
}
