using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace RenlaRa.Desktop.Helpers;

/// <summary>
/// Shared chart theme primitives applied to LiveCharts2 charts.
/// </summary>
public static class ChartThemeDefaults
{
    /// <summary>
    /// Legend / desktop-tooltip text paint used by charts, a light grey
    /// (#DCDCDC) so chart labels read against a dark backdrop.
    /// </summary>
    public static SolidColorPaint LegendTextPaint { get; } = new(new SKColor(0xDC, 0xDC, 0xDC));
}
