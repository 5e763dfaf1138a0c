using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenlaRa.Desktop.Services.Countly;

/// <summary>
/// Attached telemetry for buttons: a button with an EventKey records that event through
/// <see cref="ITelemetryService"/> each time it is clicked (only when the user allows telemetry).
/// The telemetry service records events by name, so Segments travel with the element but are not
/// sent.
/// </summary>
public static class CountlyTracking
{
    public static readonly AttachedProperty<string?> EventKeyProperty =
        AvaloniaProperty.RegisterAttached<Button, string?>("EventKey", typeof(CountlyTracking));

    public static readonly AttachedProperty<string?> SegmentsProperty =
        AvaloniaProperty.RegisterAttached<Button, string?>("Segments", typeof(CountlyTracking));

    static CountlyTracking()
    {
        EventKeyProperty.Changed.AddClassHandler<Button>(OnEventKeyChanged);
    }

    public static string? GetEventKey(Button element) => element.GetValue(EventKeyProperty);

    public static void SetEventKey(Button element, string? value) => element.SetValue(EventKeyProperty, value);

    public static string? GetSegments(Button element) => element.GetValue(SegmentsProperty);

    public static void SetSegments(Button element, string? value) => element.SetValue(SegmentsProperty, value);

    private static void OnEventKeyChanged(Button button, AvaloniaPropertyChangedEventArgs e)
    {
        // Removing first keeps one handler per button however often the key changes.
        button.Click -= OnClick;
        if (e.NewValue is string key && key.Length > 0)
        {
            button.Click += OnClick;
        }
    }

    private static void OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button || GetEventKey(button) is not { Length: > 0 } eventKey)
        {
            return;
        }

        App.GetService<ITelemetryService>()?.TrackFeatureUsed(eventKey);
    }
}
