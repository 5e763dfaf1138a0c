/*
 * Adds keyboard scrolling to the log view. The control makes itself focusable and takes focus once
 * it is on screen, so key presses reach OnKeyDown, which moves the named ScrollViewer's vertical
 * offset and marks those keys handled.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;

namespace RenlaRa.Desktop.Views.Settings;

public partial class LogViewerView : UserControl
{
    public LogViewerView()
    {
        InitializeComponent();
        Focusable = true;
        // Focus is requested once the control is in the visual tree, so arrow keys work without a
        // click first.
        AttachedToVisualTree += (_, _) => Focus();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        var scroller = this.FindControl<ScrollViewer>("LogScrollViewer");
        if (scroller is null) return;

        const double lineHeight = 50;
        // A page step is 90% of the visible height: a 400-pixel viewport scrolls 360, leaving some
        // lines of overlap.
        var pageHeight = scroller.Viewport.Height * 0.9;

        switch (e.Key)
        {
            case Key.Up:
                scroller.Offset = scroller.Offset.WithY(Math.Max(0, scroller.Offset.Y - lineHeight));
                e.Handled = true;
                break;
            case Key.Down:
                // The bottom limit is extent minus viewport: with extent 1000 and viewport 400,
                // offset 580 plus 50 stops at 600.
                scroller.Offset = scroller.Offset.WithY(Math.Min(scroller.Extent.Height - scroller.Viewport.Height, scroller.Offset.Y + lineHeight));
                e.Handled = true;
                break;
            case Key.PageUp:
                scroller.Offset = scroller.Offset.WithY(Math.Max(0, scroller.Offset.Y - pageHeight));
                e.Handled = true;
                break;
            case Key.PageDown:
                scroller.Offset = scroller.Offset.WithY(Math.Min(scroller.Extent.Height - scroller.Viewport.Height, scroller.Offset.Y + pageHeight));
                e.Handled = true;
                break;
            case Key.Home:
                // Home and End act only with Control held; otherwise the event is left unhandled.
                if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
                {
                    scroller.Offset = scroller.Offset.WithY(0);
                    e.Handled = true;
                }
                break;
            case Key.End:
                if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
                {
                    scroller.Offset = scroller.Offset.WithY(scroller.Extent.Height - scroller.Viewport.Height);
                    e.Handled = true;
                }
                break;
        }
    }
}
