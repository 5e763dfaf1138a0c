// Stand-in for the LiveChartsCore.SkiaSharpView.Avalonia package, written from RenlaRa's callers:
// a pie chart control drawn by the core's SKPieChart.

using Avalonia;
using LiveChartsCore.SkiaSharpView.SKCharts;

namespace LiveChartsCore.SkiaSharpView.Avalonia;

public class PieChart : ChartImageControl
{
    public static readonly StyledProperty<double> InitialRotationProperty =
        AvaloniaProperty.Register<PieChart, double>(nameof(InitialRotation));

    private SKPieChart? _chart;

    static PieChart()
    {
        RedrawOn<PieChart>(InitialRotationProperty);
    }

    public double InitialRotation
    {
        get => GetValue(InitialRotationProperty);
        set => SetValue(InitialRotationProperty, value);
    }

    protected override InMemorySkiaSharpChart UpdateChart()
    {
        _chart ??= new SKPieChart();
        _chart.Series = Series.ToArray();
        _chart.LegendPosition = LegendPosition;
        _chart.LegendTextPaint = LegendTextPaint;
        _chart.InitialRotation = InitialRotation;
        return _chart;
    }
}
