using System.Collections.Concurrent;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Theme brush lookup shared by the converters: the brush the current theme variant defines for
/// a key, else a fixed brush of the given colour so the target never binds to null.
/// </summary>
internal static class ThemeResources
{
    private static readonly ConcurrentDictionary<string, IBrush> Fallbacks = new();

    public static IBrush Brush(string resourceKey, string fallbackColor)
    {
        var app = Avalonia.Application.Current;
        if (app != null
            && app.TryGetResource(resourceKey, app.ActualThemeVariant, out var resource)
            && resource is IBrush brush)
        {
            return brush;
        }

        return Fallbacks.GetOrAdd(fallbackColor, c => new ImmutableSolidColorBrush(Color.Parse(c)));
    }
}
