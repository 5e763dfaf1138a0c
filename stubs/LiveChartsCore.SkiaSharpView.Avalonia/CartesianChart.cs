// Stand-in for the LiveChartsCore.SkiaSharpView.Avalonia package, written from RenlaRa's callers:
// a cartesian chart control drawn by the core's SKCartesianChart.

using Avalonia;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.SKCharts;

namespace LiveChartsCore.SkiaSharpView.Avalonia;

public class CartesianChart : ChartImageControl
{
    public static readonly StyledProperty<IEnumerable<ICartesianAxis>> XAxesProperty =
        AvaloniaProperty.Register<CartesianChart, IEnumerable<ICartesianAxis>>(nameof(XAxes), [new Axis()]);

    public static readonly StyledProperty<IEnumerable<ICartesianAxis>> YAxesProperty =
        AvaloniaProperty.Register<CartesianChart, IEnumerable<ICartesianAxis>>(nameof(YAxes), [new Axis()]);

    public static readonly StyledProperty<TooltipPosition> TooltipPositionProperty =
        AvaloniaProperty.Register<CartesianChart, TooltipPosition>(nameof(TooltipPosition), TooltipPosition.Top);

    public static readonly StyledProperty<ZoomAndPanMode> ZoomModeProperty =
        AvaloniaProperty.Register<CartesianChart, ZoomAndPanMode>(nameof(ZoomMode), ZoomAndPanMode.None);

    private SKCartesianChart? _chart;

    static CartesianChart()
    {
        RedrawOn<CartesianChart>(XAxesProperty, YAxesProperty, TooltipPositionProperty, ZoomModeProperty);
    }

    public IEnumerable<ICartesianAxis> XAxes
    {
        get => GetValue(XAxesProperty);
        set => SetValue(XAxesProperty, value);
    }

    public IEnumerable<ICartesianAxis> YAxes
    {
        get => GetValue(YAxesProperty);
        set => SetValue(YAxesProperty, value);
    }

    public TooltipPosition TooltipPosition
    {
        get => GetValue(TooltipPositionProperty);
        set => SetValue(TooltipPositionProperty, value);
    }

    public ZoomAndPanMode ZoomMode
    {
        get => GetValue(ZoomModeProperty);
        set => SetValue(ZoomModeProperty, value);
    }

    /// <summary>
    /// Each redraw copies the properties into one reused SKCartesianChart, the library's off-screen
    /// renderer. The library's own control draws on its animated live canvas instead.
    /// </summary>
    protected override InMemorySkiaSharpChart UpdateChart()
    {
        _chart ??= new SKCartesianChart();
        _chart.Series = Series.ToArray();
        _chart.XAxes = XAxes.ToArray();
        _chart.YAxes = YAxes.ToArray();
        _chart.LegendPosition = LegendPosition;
        _chart.LegendTextPaint = LegendTextPaint;
        _chart.TooltipPosition = TooltipPosition;
        _chart.ZoomMode = ZoomMode;
        return _chart;
    }
}
