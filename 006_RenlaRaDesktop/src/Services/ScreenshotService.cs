using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for capturing screenshots with F11 hotkey.
/// Registers a global F11 handler via Avalonia class handler and saves PNG files
/// to Documents/RenlaRa/Screenshots/{yyyy-MM-dd}/.
/// </summary>
public class ScreenshotService : IScreenshotService
{
    private readonly ILogger<ScreenshotService>? _logger;
    /// <summary>
    /// Static so the class handler is added once per process even if several instances are built;
    /// Avalonia class handlers are not removed per instance.
    /// </summary>
    private static bool _classHandlerRegistered;
    private int _counter;

    public ScreenshotService(ILogger<ScreenshotService>? logger = null)
    {
        _logger = logger;
        RegisterGlobalF11Handler();
    }

    /// <summary>
    /// Register a class-level key handler on Window for F11 → screenshot.
    /// This intercepts F11 BEFORE any text input control can capture it.
    /// </summary>
    private void RegisterGlobalF11Handler()
    {
        if (_classHandlerRegistered)
            return;

        _classHandlerRegistered = true;

        // Tunnel routing runs the handler from the window down before the focused control sees the
        // key, so text boxes cannot swallow F11.
        InputElement.KeyDownEvent.AddClassHandler<Window>(
            OnWindowKeyDown,
            RoutingStrategies.Tunnel,
            handledEventsToo: false);
    }

    private static void OnWindowKeyDown(Window window, KeyEventArgs e)
    {
        if (e.Key != Key.F11)
            return;

        // Only bare F11 triggers a capture; Shift+F11, Ctrl+F11 and the like pass through
        // untouched.
        if (e.KeyModifiers != KeyModifiers.None)
            return;

        // Marking it handled stops F11 from reaching the focused control or any bubbling handler.
        e.Handled = true;

        // Fire-and-forget the async capture, posting to the next UI tick
        // so the current event pipeline completes first
        Dispatcher.UIThread.Post(async () =>
        {
            // The handler is static, so the service instance is resolved from the container at
            // capture time rather than captured from the registering instance.
            var service = App.GetService<IScreenshotService>();
            var notificationService = App.GetService<INotificationService>();

            if (service == null)
                return;

            // The label comes from the main window's shell even when a dialog is captured; the
            // dialog name is appended separately in CaptureAsync.
            var screenName = GetCurrentScreenName();
            var path = await service.CaptureAsync(screenName);

            if (path != null)
            {
                var fileName = Path.GetFileName(path);
                notificationService?.ShowSuccess(
                    $"Saved: {fileName}",
                    "Screenshot Captured",
                    TimeSpan.FromSeconds(2));
            }
            else
            {
                notificationService?.ShowWarning(
                    "Screenshot capture failed.",
                    null,
                    TimeSpan.FromSeconds(2));
            }
        });
    }

    private static string GetCurrentScreenName()
    {
        // "Unknown" is returned when the app is not a classic desktop lifetime, when the main
        // window's content is not the app shell, or when no navigation item is selected.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return "Unknown";

        var window = desktop.MainWindow;
        if (window?.DataContext is ViewModels.RootViewModel root &&
            root.CurrentContent is ViewModels.Shell.AppShellViewModel shell)
        {
            return shell.SelectedNavigationItem?.Label ?? "Unknown";
        }

        return "Unknown";
    }

    /// <summary>
    /// Captures a screenshot of the topmost window (an open dialog if any, otherwise the main window).
    /// The file is saved as PNG in Documents/RenlaRa/Screenshots/{date}/.
    /// </summary>
    /// <param name="screenName">Name of the current screen (used in filename)</param>
    /// <returns>Path to the saved screenshot, or null if capture failed</returns>
    public Task<string?> CaptureAsync(string screenName)
    {
        try
        {
            var (topWindow, dialogName) = GetTopmostWindow();
            if (topWindow == null)
            {
                _logger?.LogWarning("Cannot capture screenshot: no window found");
                return Task.FromResult<string?>(null);
            }

            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var date = DateTime.Now.ToString("yyyy-MM-dd");
            var folder = Path.Combine(basePath, "RenlaRa", "Screenshots", date);

            Directory.CreateDirectory(folder);

            // The counter is per instance and never resets, even when the date folder changes, so
            // numbering keeps climbing across days in one session.
            _counter++;
            var sanitized = SanitizeFileName(
                string.IsNullOrEmpty(dialogName) ? screenName : $"{screenName}-{dialogName}");

            // D3 pads to three digits, so the 7th capture on "Budget" with dialog "Edit Account"
            // gives "007-Budget-Edit Account.png"; past 999 the number simply widens.
            var fileName = $"{_counter:D3}-{sanitized}.png";
            var path = Path.Combine(folder, fileName);

            // Bounds are in device-independent units; multiplying by RenderScaling gives physical
            // pixels, e.g. 800×600 at scale 1.5 becomes 1200×900 at 144 DPI, so the image matches
            // what is on screen.
            using var bitmap = new RenderTargetBitmap(
                new PixelSize(
                    (int)(topWindow.Bounds.Width * topWindow.RenderScaling),
                    (int)(topWindow.Bounds.Height * topWindow.RenderScaling)),
                new Avalonia.Vector(96 * topWindow.RenderScaling, 96 * topWindow.RenderScaling));

            bitmap.Render(topWindow);
            bitmap.Save(path);

            _logger?.LogInformation("Screenshot saved: {FilePath}", path);

            return Task.FromResult<string?>(path);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to capture screenshot for screen '{ScreenName}'", screenName);
            return Task.FromResult<string?>(null);
        }
    }

    /// <summary>
    /// Gets the topmost window in the window stack, falling back to MainWindow.
    /// Also returns any dialog name for filename purposes.
    /// </summary>
    private static (Window? window, string? dialogName) GetTopmostWindow()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return (null, null);

        var mainWindow = desktop.MainWindow;
        var windows = desktop.Windows;

        // If there are multiple windows, find the topmost one that's not the main window
        if (windows.Count > 1)
        {
            // Scans from the end of the window list; an active dialog is preferred over one that
            // is merely visible.
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                var window = windows[i];
                // Skip the main window and look for dialogs
                if (window != mainWindow && window.IsActive)
                {
                    var dialogName = GetWindowName(window);
                    return (window, dialogName);
                }
            }

            // If no active dialog found, check for any visible dialogs
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                var window = windows[i];
                if (window != mainWindow && window.IsVisible)
                {
                    var dialogName = GetWindowName(window);
                    return (window, dialogName);
                }
            }
        }

        // Still null if no main window is set; CaptureAsync then logs a warning and returns null.
        return (mainWindow, null);
    }

    /// <summary>
    /// Gets a short name for a window (typically from its DataContext ViewModel type or Title).
    /// </summary>
    private static string? GetWindowName(Window window)
    {
        // A title equal to the app name, in any letter case, is skipped because it says nothing
        // about which dialog is open.
        if (!string.IsNullOrWhiteSpace(window.Title) &&
            !window.Title.Equals("RenlaRa", StringComparison.OrdinalIgnoreCase))
        {
            return window.Title;
        }

        if (window.DataContext is { } dataContext)
        {
            var typeName = dataContext.GetType().Name;
            // Removes every "ViewModel" occurrence, so "ServerCredentialPromptViewModel" becomes
            // "ServerCredentialPrompt".
            return typeName.Replace("ViewModel", "");
        }

        return "Dialog";
    }

    private static string SanitizeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var sanitized = string.Join("", name.Select(c => invalid.Contains(c) ? '-' : c));

        // Collapses runs of dashes left by replaced characters, e.g. "a//b" → "a--b" → "a-b", then
        // trims dashes at both ends; a name made only of invalid characters ends up empty.
        while (sanitized.Contains("--"))
            sanitized = sanitized.Replace("--", "-");

        return sanitized.Trim('-');
    }
}
