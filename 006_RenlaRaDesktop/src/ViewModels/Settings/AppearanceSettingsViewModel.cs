/*
 * Loads the appearance settings from the settings service in the constructor, exposes them as
 * observable properties, and writes each change back. Theme and density are groups of booleans.
 * Each select command sets one flag true and the rest false, then stores the matching enum value.
 * Theme commands also switch the running Avalonia app's theme variant. Scale uses two values:
 * PendingScale follows the slider, and InterfaceScale is the applied value. ApplyPendingScale
 * commits the pending value. The two sidebar options are saved at once through their change hooks.
 */
namespace RenlaRa.Desktop.ViewModels.Settings
{
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using Avalonia;
    using Avalonia.Controls;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using RenlaRa.Desktop.Services;

    public partial class AppearanceSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The source for every loaded value and the destination for every change made here.
        /// </summary>
        private readonly IDesktopSettingsService _settingsService;

        /// <summary>
        /// After loading, a theme flag is true only if the stored theme matches its enum value; if
        /// none match, all six stay false.
        /// </summary>
        [ObservableProperty]
        private bool _isLightTheme;

        [ObservableProperty]
        private bool _isDarkTheme;

        [ObservableProperty]
        private bool _isEveningTheme;

        [ObservableProperty]
        private bool _isBlackTheme;

        [ObservableProperty]
        private bool _isSunsetTheme;

        [ObservableProperty]
        private bool _isSystemTheme;

        /// <summary>
        /// Committed scale, as a percentage; the service is told only when a commit changes it.
        /// </summary>
        [ObservableProperty]
        private int _interfaceScale;

        /// <summary>
        /// Value shown and adjusted by the slider before it is committed.
        /// </summary>
        [ObservableProperty]
        private int _pendingScale;

        /// <summary>
        /// While true, changes to InterfaceScale leave PendingScale alone, so an outside update
        /// cannot reset the slider mid-drag.
        /// </summary>
        [ObservableProperty]
        private bool _isDragging;

        [ObservableProperty]
        private bool _isCompactDensity;

        [ObservableProperty]
        private bool _isComfortableDensity;

        [ObservableProperty]
        private bool _isSpaciousDensity;

        [ObservableProperty]
        private bool _startWithSidebarCollapsed;

        [ObservableProperty]
        private bool _showAccountBalancesInSidebar;

        /// <summary>
        /// Computed from PendingScale, so OnPendingScaleChanged raises its notification; a
        /// PendingScale of 120 shows "120%".
        /// </summary>
        public string ScaleDisplayText => $"{PendingScale}%";

        /// <summary>
        /// Bounds and step for the view's slider; nothing in this class checks scale values against
        /// them.
        /// </summary>
        public int MinScale => 50;
        public int MaxScale => 200;
        public int ScaleStep => 10;

        /// <summary>
        /// With PendingScale 120 and InterfaceScale 100, both become 120 and the service stores
        /// 120. If they are equal, nothing is stored. IsDragging is cleared either way.
        /// </summary>
        public void ApplyPendingScale()
        {
            if (PendingScale != InterfaceScale)
            {
                InterfaceScale = PendingScale;
                _settingsService.InterfaceScale = PendingScale;
            }

            IsDragging = false;
        }

        /// <summary>
        /// Call at the start of a drag, before PendingScale changes, so the guard in
        /// OnInterfaceScaleChanged takes effect.
        /// </summary>
        public void StartDragging()
        {
            IsDragging = true;
        }

        public AppearanceSettingsViewModel(IDesktopSettingsService settingsService)
        {
            _settingsService = settingsService;
            // Loading runs through the property setters, so change hooks fire. A sidebar value
            // that differs from false is written back to the service unchanged.
            LoadCurrentSettings();
        }

        private void LoadCurrentSettings()
        {
            var theme = _settingsService.Theme;
            IsLightTheme = theme == AppTheme.Light;
            IsDarkTheme = theme == AppTheme.Dark;
            IsBlackTheme = theme == AppTheme.Black;
            IsSunsetTheme = theme == AppTheme.Sunset;
            IsEveningTheme = theme == AppTheme.Evening;
            IsSystemTheme = theme == AppTheme.System;

            // InterfaceScale's hook already copies the value into PendingScale, because IsDragging
            // is false, so the next line changes nothing.
            InterfaceScale = _settingsService.InterfaceScale;
            PendingScale = _settingsService.InterfaceScale;

            var density = _settingsService.Density;
            IsCompactDensity = density == UIDensity.Compact;
            IsComfortableDensity = density == UIDensity.Comfortable;
            IsSpaciousDensity = density == UIDensity.Spacious;

            StartWithSidebarCollapsed = _settingsService.StartWithSidebarCollapsed;
            ShowAccountBalancesInSidebar = _settingsService.ShowAccountBalancesInSidebar;
        }

        /// <summary>
        /// Keeps the slider showing the committed scale whenever no drag is in progress.
        /// </summary>
        partial void OnInterfaceScaleChanged(int value)
        {
            if (!IsDragging && PendingScale != value)
                PendingScale = value;
        }

        partial void OnPendingScaleChanged(int value)
        {
            OnPropertyChanged(nameof(ScaleDisplayText));
        }

        /// <summary>
        /// Saved at once; there is no separate apply step as there is for scale.
        /// </summary>
        partial void OnStartWithSidebarCollapsedChanged(bool value)
        {
            _settingsService.StartWithSidebarCollapsed = value;
        }

        partial void OnShowAccountBalancesInSidebarChanged(bool value)
        {
            _settingsService.ShowAccountBalancesInSidebar = value;
        }

        /// <summary>
        /// The store happens before ApplyTheme, so the choice is saved even if no App instance is
        /// available to apply it.
        /// </summary>
        [RelayCommand]
        private void SelectLightTheme()
        {
            IsLightTheme = true;
            IsDarkTheme = false;
            IsBlackTheme = false;
            IsSunsetTheme = false;
            IsEveningTheme = false;
            IsSystemTheme = false;

            _settingsService.Theme = AppTheme.Light;
            ApplyTheme(AppTheme.Light);
        }

        [RelayCommand]
        private void SelectDarkTheme()
        {
            IsLightTheme = false;
            IsDarkTheme = true;
            IsBlackTheme = false;
            IsSunsetTheme = false;
            IsEveningTheme = false;
            IsSystemTheme = false;

            _settingsService.Theme = AppTheme.Dark;
            ApplyTheme(AppTheme.Dark);
        }

        [RelayCommand]
        private void SelectBlackTheme()
        {
            IsLightTheme = false;
            IsDarkTheme = false;
            IsBlackTheme = true;
            IsSunsetTheme = false;
            IsEveningTheme = false;
            IsSystemTheme = false;

            _settingsService.Theme = AppTheme.Black;
            ApplyTheme(AppTheme.Black);
        }

        [RelayCommand]
        private void SelectSunsetTheme()
        {
            IsLightTheme = false;
            IsDarkTheme = false;
            IsBlackTheme = false;
            IsSunsetTheme = true;
            IsEveningTheme = false;
            IsSystemTheme = false;

            _settingsService.Theme = AppTheme.Sunset;
            ApplyTheme(AppTheme.Sunset);
        }

        [RelayCommand]
        private void SelectEveningTheme()
        {
            IsLightTheme = false;
            IsDarkTheme = false;
            IsBlackTheme = false;
            IsSunsetTheme = false;
            IsEveningTheme = true;
            IsSystemTheme = false;

            _settingsService.Theme = AppTheme.Evening;
            ApplyTheme(AppTheme.Evening);
        }

        [RelayCommand]
        private void SelectSystemTheme()
        {
            IsLightTheme = false;
            IsDarkTheme = false;
            IsBlackTheme = false;
            IsSunsetTheme = false;
            IsEveningTheme = false;
            IsSystemTheme = true;

            _settingsService.Theme = AppTheme.System;
            ApplyTheme(AppTheme.System);
        }

        /// <summary>
        /// Acts only when Application.Current is this program's App. Otherwise the stored theme
        /// changes but the running UI does not. Light and Dark use Avalonia's built-in variants.
        /// System maps to ThemeVariant.Default, which follows the platform setting. Black, Sunset
        /// and Evening use variants defined on App.
        /// </summary>
        private void ApplyTheme(AppTheme theme)
        {
            if (Application.Current is App app)
            {
                switch (theme)
                {
                    case AppTheme.Light:
                        app.SetTheme(Avalonia.Styling.ThemeVariant.Light);
                        break;
                    case AppTheme.Dark:
                        app.SetTheme(Avalonia.Styling.ThemeVariant.Dark);
                        break;
                    case AppTheme.Black:
                        app.SetTheme(App.BlackTheme);
                        break;
                    case AppTheme.Sunset:
                        app.SetTheme(App.SunsetTheme);
                        break;
                    case AppTheme.Evening:
                        app.SetTheme(App.EveningTheme);
                        break;
                    case AppTheme.System:
                        app.SetTheme(Avalonia.Styling.ThemeVariant.Default);
                        break;
                }
            }
        }

        /// <summary>
        /// Density is only stored here; unlike themes, no change is pushed to the running UI by
        /// this class.
        /// </summary>
        [RelayCommand]
        private void SelectCompactDensity()
        {
            IsCompactDensity = true;
            IsComfortableDensity = false;
            IsSpaciousDensity = false;

            _settingsService.Density = UIDensity.Compact;
        }

        [RelayCommand]
        private void SelectComfortableDensity()
        {
            IsCompactDensity = false;
            IsComfortableDensity = true;
            IsSpaciousDensity = false;

            _settingsService.Density = UIDensity.Comfortable;
        }

        [RelayCommand]
        private void SelectSpaciousDensity()
        {
            IsCompactDensity = false;
            IsComfortableDensity = false;
            IsSpaciousDensity = true;

            _settingsService.Density = UIDensity.Spacious;
        }
    }
}
