/*
 * Shows the wait cursor on the main window while any scope is open, using a process-wide count so
 * nested or overlapping scopes share one cursor change. Enter switches to Wait only when the count
 * goes from 0 to 1, and Dispose restores Arrow when the count returns to zero. Cursor changes
 * always run on the UI thread, posted there when called from elsewhere.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Threading;
using RenlaRa.Desktop;

namespace RenlaRa.Desktop.Services;

public sealed class BusyCursorScope : IDisposable
{
    private static readonly object Lock = new();
    private static int _refCount;
    private bool _disposed;

    private BusyCursorScope()
    {
    }

    public static BusyCursorScope Enter()
    {
        lock (Lock)
        {
            _refCount++;
            if (_refCount == 1)
            {
                SetCursor(StandardCursorType.Wait);
            }
        }

        return new BusyCursorScope();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Each instance decrements the shared count at most once, so disposing the same scope
        // twice cannot release another caller's scope.
        _disposed = true;
        lock (Lock)
        {
            _refCount--;
            // The count is clamped at zero so extra releases cannot leave it negative and delay
            // the next wait cursor.
            if (_refCount <= 0)
            {
                _refCount = 0;
                SetCursor(StandardCursorType.Arrow);
            }
        }
    }

    private static void SetCursor(StandardCursorType cursorType)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            ApplyCursor(cursorType);
        }
        else
        {
            // From a background thread the change is queued, so the cursor may update only after
            // Enter or Dispose has returned.
            Dispatcher.UIThread.Post(() => ApplyCursor(cursorType));
        }
    }

    private static void ApplyCursor(StandardCursorType cursorType)
    {
        // Nothing happens outside a classic desktop lifetime or before a main window exists.
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            var window = lifetime.MainWindow;
            if (window != null)
            {
                window.Cursor = new Cursor(cursorType);
            }
        }
    }
}
