using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels;
using RenlaRa.Desktop.ViewModels.Shell;

namespace RenlaRa.Desktop.Views;

public partial class MainWindow : Window
{
    private IDesktopSettingsService? _settingsService;
    private bool _isInitialized;
    private bool _positionApplied;

    public MainWindow()
    {
        InitializeComponent();

        PositionChanged += OnPositionChanged;
        PropertyChanged += OnWindowPropertyChanged;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // Window position and size are applied only on the first open. The settings service is
        // resolved here, so it stays null until then.
        if (!_positionApplied)
        {
            _positionApplied = true;
            _settingsService = App.GetService<IDesktopSettingsService>();
            ApplyWindowPositionAndSize();
        }
    }

    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        _isInitialized = true;

        // Set TopLevel on RootViewModel for dialog services
        if (DataContext is RootViewModel vm)
        {
            // TopLevel must be set before InitializeAsync, which may open dialogs.
            vm.TopLevel = this;
            // Initialization starts 300 ms after load. The splash bound to IsLoading stays visible
            // until the view model clears it.
            await Task.Delay(300);
            // ConfigureAwait(true) keeps the continuation on the UI thread. Any exception escapes
            // this async void method to the dispatcher.
            await vm.InitializeAsync().ConfigureAwait(true);
        }
    }

    private void ApplyWindowPositionAndSize()
    {
        var screen = Screens.Primary;
        if (screen is null) return;

        if (_settingsService != null &&
            _settingsService.WindowWidth.HasValue &&
            _settingsService.WindowHeight.HasValue)
        {
            var savedX = _settingsService.WindowX ?? 0;
            var savedY = _settingsService.WindowY ?? 0;
            var savedWidth = _settingsService.WindowWidth.Value;
            var savedHeight = _settingsService.WindowHeight.Value;
            var wasMaximized = _settingsService.WindowIsMaximized;

            // Find the screen containing the saved position
            var matchingScreen = FindMatchingScreen(
                _settingsService.WindowScreenX,
                _settingsService.WindowScreenY,
                _settingsService.WindowScreenWidth,
                _settingsService.WindowScreenHeight);

            // If no exact match, find which screen the window center is on
            if (matchingScreen is null)
            {
                // Used when the saved monitor bounds are absent or match nothing. The screen
                // holding the saved window's center is taken instead, and the primary screen if no
                // screen holds it.
                var windowCenterX = savedX + savedWidth / 2;
                var windowCenterY = savedY + savedHeight / 2;
                matchingScreen = FindScreenContainingPoint(windowCenterX, windowCenterY);
            }

            var targetScreen = matchingScreen ?? screen;

            // Validate saved position is valid (window at least partially on screen)
            if (IsValidWindowPosition(savedX, savedY, savedWidth, savedHeight, targetScreen))
            {
                // The 1024x640 floor applies on restore too, so a smaller saved size grows to the
                // floor. A saved 800x500 opens at 1024x640 at the saved position.
                Width = Math.Max(savedWidth, 1024);
                Height = Math.Max(savedHeight, 640);
                Position = new PixelPoint((int)savedX, (int)savedY);

                if (wasMaximized)
                {
                    WindowState = WindowState.Maximized;
                }
                return;
            }

            // Saved position is off-screen, center with saved size
            CenterOnScreen(targetScreen, savedWidth, savedHeight, 1024, 640);
            return;
        }

        // Default: center on primary screen with 2/3 size
        var primaryScaling = screen.Scaling;
        var primaryWorkingArea = screen.WorkingArea;
        // Default size is two thirds of the primary working area. 1920x1080 at scaling 1 gives
        // 1280x720, then the 1024x640 floor applies.
        var width = (primaryWorkingArea.Width / primaryScaling) * 2 / 3;
        var height = (primaryWorkingArea.Height / primaryScaling) * 2 / 3;
        CenterOnScreen(screen, width, height, 1024, 640);
    }

    private Screen? FindMatchingScreen(double? screenX, double? screenY, double? screenWidth, double? screenHeight)
    {
        if (!screenX.HasValue || !screenY.HasValue || !screenWidth.HasValue || !screenHeight.HasValue)
        {
            return null;
        }

        // Find screen matching the saved screen bounds (with some tolerance for scaling changes)
        foreach (var s in Screens.All)
        {
            var bounds = s.Bounds;

            // Check if this screen roughly matches the saved screen
            var xDiff = Math.Abs(bounds.X - screenX.Value);
            var yDiff = Math.Abs(bounds.Y - screenY.Value);
            var wDiff = Math.Abs(bounds.Width - screenWidth.Value);
            var hDiff = Math.Abs(bounds.Height - screenHeight.Value);

            // Tolerance is 50 px on the origin and 100 px on the size, so a monitor that changed
            // scaling or resolution slightly still counts as the same one. The first screen within
            // tolerance wins.
            if (xDiff <= 50 && yDiff <= 50 && wDiff <= 100 && hDiff <= 100)
            {
                return s;
            }
        }

        return null;
    }

    private Screen? FindScreenContainingPoint(double x, double y)
    {
        var point = new PixelPoint((int)x, (int)y);
        foreach (var s in Screens.All)
        {
            if (s.Bounds.Contains(point))
            {
                return s;
            }
        }
        return null;
    }

    private void CenterOnScreen(Screen screen, double desiredWidth, double desiredHeight, double minWidth, double minHeight)
    {
        var workingArea = screen.WorkingArea;
        var scaling = screen.Scaling;

        Width = Math.Max(desiredWidth, minWidth);
        Height = Math.Max(desiredHeight, minHeight);

        // Working area is in pixels, so the window size is multiplied by scaling before subtracting.
        // A 2560x1440 area at scaling 2 with a 1024 wide window gets x = (2560 - 2048) / 2 = 256.
        var x = (int)(workingArea.X + (workingArea.Width - Width * scaling) / 2);
        var y = (int)(workingArea.Y + (workingArea.Height - Height * scaling) / 2);
        // Negative results are clamped to 0.
        Position = new PixelPoint(Math.Max(0, x), Math.Max(0, y));
    }

    private bool IsValidWindowPosition(double x, double y, double width, double height, Screen screen)
    {
        // Check for invalid values
        if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(width) || double.IsNaN(height))
        {
            return false;
        }

        if (double.IsInfinity(x) || double.IsInfinity(y) || double.IsInfinity(width) || double.IsInfinity(height))
        {
            return false;
        }

        // Zero or negative sizes fail, along with NaN and infinity, so corrupt settings fall
        // through to centering.
        if (width <= 0 || height <= 0)
        {
            return false;
        }

        // Check if window is at least partially visible on the screen
        var workingArea = screen.WorkingArea;
        var scaling = screen.Scaling;

        var screenX = workingArea.X;
        var screenY = workingArea.Y;
        var screenRight = workingArea.X + workingArea.Width;
        var screenBottom = workingArea.Y + workingArea.Height;

        // At least 50 pixels of the window must remain on the screen on each side
        if (x < screenX - width * scaling + 50)
        {
            return false;
        }

        if (y < screenY - height * scaling + 50)
        {
            return false;
        }

        if (x > screenRight - 50)
        {
            return false;
        }

        if (y > screenBottom - 50)
        {
            return false;
        }

        return true;
    }

    private void OnPositionChanged(object? sender, PixelPointEventArgs e)
    {
        SaveWindowState();
    }

    private void OnWindowPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == WidthProperty || e.Property == HeightProperty || e.Property == WindowStateProperty)
        {
            SaveWindowState();
        }
    }

    private void SaveWindowState()
    {
        // Events raised while OnOpened restores the position arrive before OnLoaded sets
        // _isInitialized. They are ignored here, so restoring cannot overwrite the saved values
        // with intermediate ones.
        if (!_isInitialized || _settingsService is null) return;

        // Don't save when minimized (position is -32000,-32000)
        if (WindowState == WindowState.Minimized) return;

        var isMaximized = WindowState == WindowState.Maximized;

        // Save maximized state separately
        _settingsService.WindowIsMaximized = isMaximized;

        // Save position/size when not maximized (so we know where to restore when unmaximizing)
        if (!isMaximized && Width > 100 && Height > 100)
        {
            _settingsService.WindowX = Position.X;
            _settingsService.WindowY = Position.Y;
            _settingsService.WindowWidth = Width;
            _settingsService.WindowHeight = Height;

            // Save which screen the window is on to handle screen resolution/scaling changes
            // Use window center to find screen (more reliable than just top-left corner)
            var windowCenterX = Position.X + Width / 2;
            var windowCenterY = Position.Y + Height / 2;
            // Falls back to the primary screen when the center lies outside every screen. The
            // screen bounds are then stored from the primary.
            var currentScreen = FindScreenContainingPoint(windowCenterX, windowCenterY) ?? Screens.Primary;
            if (currentScreen is not null)
            {
                _settingsService.WindowScreenX = currentScreen.Bounds.X;
                _settingsService.WindowScreenY = currentScreen.Bounds.Y;
                _settingsService.WindowScreenWidth = currentScreen.Bounds.Width;
                _settingsService.WindowScreenHeight = currentScreen.Bounds.Height;
            }
        }
    }

    // Handle Ctrl + Scroll wheel for zoom
    private void OnPointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        if (!e.KeyModifiers.HasFlag(KeyModifiers.Control)) return;

        var vm = DataContext as RootViewModel;
        if (vm is null) return;

        // Scroll up = zoom in, scroll down = zoom out
        var direction = e.Delta.Y > 0 ? 1 : -1;
        vm.ZoomByScroll(direction);

        // Marking the wheel event handled keeps Ctrl+scroll from also scrolling the content.
        e.Handled = true;
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        var vm = DataContext as RootViewModel;
        var shell = vm?.CurrentContent as AppShellViewModel;

        var ctrl = e.KeyModifiers.HasFlag(KeyModifiers.Control);
        var shift = e.KeyModifiers.HasFlag(KeyModifiers.Shift);

        // Ctrl+1-5: Switch tabs directly
        if (ctrl && !shift && shell != null)
        {
            var items = shell.NavigationItems;
            switch (e.Key)
            {
                case Key.D1:
                    // Each digit is handled only if that many items exist. Otherwise the key
                    // passes through unhandled.
                    if (items.Count > 0) { items[0].SelectCommand.Execute(null); e.Handled = true; }
                    break;
                case Key.D2:
                    if (items.Count > 1) { items[1].SelectCommand.Execute(null); e.Handled = true; }
                    break;
                case Key.D3:
                    if (items.Count > 2) { items[2].SelectCommand.Execute(null); e.Handled = true; }
                    break;
                case Key.D4:
                    if (items.Count > 3) { items[3].SelectCommand.Execute(null); e.Handled = true; }
                    break;
                case Key.D5:
                    if (items.Count > 4) { items[4].SelectCommand.Execute(null); e.Handled = true; }
                    break;
            }
        }

        // Ctrl+, = Settings (footer item)
        if (ctrl && !shift && shell != null)
        {
            switch (e.Key)
            {
                case Key.OemComma: // Ctrl + ,
                    var footerItems = shell.FooterNavigationItems;
                    // Settings is the first footer item; nothing happens when the footer is empty.
                    if (footerItems.Count > 0)
                    {
                        footerItems[0].SelectCommand.Execute(null);
                        e.Handled = true;
                    }
                    break;
            }
        }

        // Ctrl+B = Toggle sidebar
        if (ctrl && !shift && shell != null)
        {
            switch (e.Key)
            {
                case Key.B:
                    shell.ToggleSidebarCommand.Execute(null);
                    e.Handled = true;
                    break;
            }
        }

        // Ctrl+Shift+D = Toggle dark mode (theme)
        if (ctrl && shift && shell != null)
        {
            switch (e.Key)
            {
                case Key.D:
                    ToggleDarkMode();
                    e.Handled = true;
                    break;
            }
        }

        // F5 is swallowed
        if (e.Key == Key.F5 && !ctrl && !shift)
        {
            e.Handled = true;
        }

        // Ctrl+Plus / Ctrl+Num+ = Zoom In
        // Ctrl+Minus / Ctrl+Num- = Zoom Out
        // Ctrl+0 / Ctrl+Num0 / Ctrl+Num* = Reset Zoom
        if (ctrl && !shift && vm != null)
        {
            switch (e.Key)
            {
                // Zoom In
                case Key.Add:
                case Key.OemPlus:  // Plus key (or equals key on shifted keyboards)
                    vm.ZoomIn();
                    e.Handled = true;
                    break;

                // Zoom Out
                case Key.Subtract:
                case Key.OemMinus:  // Minus key
                    vm.ZoomOut();
                    e.Handled = true;
                    break;

                // Reset Zoom
                case Key.D0:  // Number zero (primary reset)
                case Key.NumPad0:
                case Key.Multiply:
                    vm.ZoomReset();
                    e.Handled = true;
                    break;
            }
        }
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Save state before closing
        SaveWindowState();

        // Base class handles the actual closing
        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        // Unsubscribe from events to prevent memory leaks
        PositionChanged -= OnPositionChanged;
        PropertyChanged -= OnWindowPropertyChanged;

        base.OnClosed(e);
    }

    private void ToggleDarkMode()
    {
        // Does nothing if the running application is not App.
        if (Avalonia.Application.Current is App app)
        {
            app.ToggleTheme();
        }
    }
}
