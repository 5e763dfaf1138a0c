/*
 * Keeps one ContentPresenter per content object, so switching CurrentContent back to an earlier
 * object shows its existing view again instead of building a new one. Each change of
 * CurrentContent runs OnCurrentContentChanged. That handler hides the previous presenter, then
 * either reveals the cached presenter for the new object or creates, caches and adds a new one.
 * Hidden presenters stay in the Grid's Children, so the dictionary and Children must be changed
 * together, as ClearCache and RemoveFromCache do. Entries leave the cache only through those two
 * methods.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Serilog;
using System.Collections.Generic;
using System.Linq;

namespace RenlaRa.Desktop.Controls
{
    public class ViewCache : Grid
    {
        /// <summary>
        /// Keys use the content object's Equals and GetHashCode, so two distinct objects that
        /// compare equal share one presenter.
        /// </summary>
        private readonly Dictionary<object, ContentPresenter> _viewCache = new();
        /// <summary>
        /// The presenter currently on top; it is null when the content is null or when the shown
        /// entry was removed.
        /// </summary>
        private ContentPresenter? _currentPresenter;

        public static readonly StyledProperty<object?> CurrentContentProperty =
            AvaloniaProperty.Register<ViewCache, object?>(nameof(CurrentContent));

        public object? CurrentContent
        {
            get => GetValue(CurrentContentProperty);
            set => SetValue(CurrentContentProperty, value);
        }

        static ViewCache()
        {
            // Registered once for the class in the static constructor, so every instance routes
            // its own CurrentContent changes to its handler.
            CurrentContentProperty.Changed.AddClassHandler<ViewCache>((x, e) => x.OnCurrentContentChanged(e));
        }

        private void OnCurrentContentChanged(AvaloniaPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue;
            var oldValue = e.OldValue;

            Log.Debug("[ViewCache] Content changed: {OldType} -> {NewType}",
                oldValue?.GetType().Name ?? "null",
                newValue?.GetType().Name ?? "null");

            if (newValue != null)
            {
                Log.Debug("[ViewCache] New ViewModel instance hash: {Hash}", newValue.GetHashCode());
            }

            // Hide current presenter if exists
            if (_currentPresenter != null)
            {
                Log.Debug("[ViewCache] Hiding current presenter (ZIndex=-1, IsHitTestVisible=false)");
                // Hidden presenters stay in Children with their state intact; a lower ZIndex, no
                // hit testing and zero opacity keep them out of sight and out of input.
                _currentPresenter.ZIndex = -1;
                _currentPresenter.IsHitTestVisible = false;
                _currentPresenter.Opacity = 0;
            }

            // Null content leaves every presenter hidden and nothing shown.
            if (newValue == null)
            {
                _currentPresenter = null;
                return;
            }

            // Try to get from cache
            if (_viewCache.TryGetValue(newValue, out var cachedPresenter))
            {
                Log.Information("[ViewCache] CACHE HIT - Found cached view for {ViewModelType} (hash: {Hash})",
                    newValue.GetType().Name, newValue.GetHashCode());
                // Bring to front
                cachedPresenter.ZIndex = 1;
                cachedPresenter.IsHitTestVisible = true;
                cachedPresenter.Opacity = 1;
                _currentPresenter = cachedPresenter;
            }
            else
            {
                Log.Information("[ViewCache] CACHE MISS - Creating new view for {ViewModelType} (hash: {Hash})",
                    newValue.GetType().Name, newValue.GetHashCode());

                Log.Debug("[ViewCache] Current cache contains {Count} entries", _viewCache.Count);
                foreach (var kvp in _viewCache)
                {
                    Log.Debug("[ViewCache]   - {Type} (hash: {Hash})", kvp.Key.GetType().Name, kvp.Key.GetHashCode());
                }

                // Create new presenter
                var newPresenter = new ContentPresenter
                {
                    Content = newValue,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                    HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                    VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                    ZIndex = 1,
                    IsHitTestVisible = true,
                    Opacity = 1
                };

                // The cache and Children gain the presenter together, so each cached key maps to
                // one child.
                _viewCache[newValue] = newPresenter;
                Children.Add(newPresenter);
                _currentPresenter = newPresenter;

                Log.Debug("[ViewCache] Added new presenter, total cached views: {Count}", _viewCache.Count);
            }
        }

        public void ClearCache()
        {
            Log.Information("[ViewCache] ClearCache called - clearing {Count} cached views", _viewCache.Count);
            Children.Clear();
            _viewCache.Clear();
            _currentPresenter = null;
        }

        public void RemoveFromCache(object viewModel)
        {
            // Objects that are not in the cache are ignored, and CurrentContent itself is left
            // unchanged.
            if (_viewCache.TryGetValue(viewModel, out var presenter))
            {
                Children.Remove(presenter);
                _viewCache.Remove(viewModel);
                // Clearing the reference stops the next content change from restyling a presenter
                // that is no longer in Children.
                if (_currentPresenter == presenter)
                {
                    _currentPresenter = null;
                }
            }
        }
    }
}
