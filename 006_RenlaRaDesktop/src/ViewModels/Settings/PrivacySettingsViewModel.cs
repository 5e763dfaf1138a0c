/*
 * Backs a privacy settings page. The user picks one telemetry level from three mutually exclusive
 * flags, and the chosen level is copied into the settings service, the optional telemetry service
 * and the crash-reporting toggle, then saved. Commands open the local telemetry log, the crash log
 * folder or a web page in the shell, and export or clear locally stored telemetry. Results and
 * errors are shown through StatusMessage rather than thrown.
 */
using System.Diagnostics;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

public partial class PrivacySettingsViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _settingsService;
    /// <summary>
    /// Optional. When it is null, export and delete only set a status message, and the local event
    /// count stays 0.
    /// </summary>
    private readonly ITelemetryService? _telemetryService;

    [ObservableProperty]
    private TelemetryLevel _telemetryLevel;

    [ObservableProperty]
    private bool _crashReportingEnabled;

    [ObservableProperty]
    private bool _isEssentialSelected;

    [ObservableProperty]
    private bool _isCrashReportsSelected;

    [ObservableProperty]
    private bool _isUsageAnalyticsSelected;

    [ObservableProperty]
    private int _localLogEventCount;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private bool _isBusy;

    public PrivacySettingsViewModel(
        IDesktopSettingsService settingsService,
        ITelemetryService? telemetryService = null,
        ICrashReportingService? crashReportingService = null)
    {
        _settingsService = settingsService;
        _telemetryService = telemetryService;
        TelemetryLevel = settingsService.TelemetryLevel;
        // The generated setter runs OnCrashReportingEnabledChanged when the value differs from
        // false, so loading true writes it back and saves.
        CrashReportingEnabled = settingsService.CrashReportingEnabled;
        LocalLogEventCount = telemetryService?.LocalLogEventCount ?? 0;
        // Whichever flag becomes true fires its change handler, which runs ApplyTelemetryLevel. So
        // constructing the view model already saves and may realign CrashReportingEnabled with the
        // loaded level.
        IsEssentialSelected = TelemetryLevel == TelemetryLevel.Essential;
        IsCrashReportsSelected = TelemetryLevel == TelemetryLevel.CrashReports;
        IsUsageAnalyticsSelected = TelemetryLevel == TelemetryLevel.UsageAnalytics;
    }

    /// <summary>
    /// Shared by all three radio-flag handlers after TelemetryLevel is set, so the level and the
    /// crash toggle are persisted together.
    /// </summary>
    private void ApplyTelemetryLevel()
    {
        _settingsService.TelemetryLevel = TelemetryLevel;
        // Uses the enum's numeric order. Any level whose value is at or above CrashReports turns
        // crash reporting on, and anything below turns it off.
        var anyEnabled = TelemetryLevel >= TelemetryLevel.CrashReports;
        // Assigning the property also fires OnCrashReportingEnabledChanged when the value changes,
        // which writes and saves the same flag again.
        CrashReportingEnabled = anyEnabled;
        _settingsService.CrashReportingEnabled = anyEnabled;
        if (_telemetryService != null)
        {
            _telemetryService.Level = TelemetryLevel;
        }
        _settingsService.SaveAsync();
    }

    partial void OnCrashReportingEnabledChanged(bool value)
    {
        _settingsService.CrashReportingEnabled = value;
        _settingsService.SaveAsync();
    }

    /// <summary>
    /// Only a true value acts. The false assignments made by the sibling handlers return without
    /// doing anything, so the handlers do not recurse into each other.
    /// </summary>
    partial void OnIsEssentialSelectedChanged(bool value)
    {
        if (value)
        {
            TelemetryLevel = TelemetryLevel.Essential;
            IsCrashReportsSelected = false;
            IsUsageAnalyticsSelected = false;
            ApplyTelemetryLevel();
        }
    }

    partial void OnIsCrashReportsSelectedChanged(bool value)
    {
        if (value)
        {
            TelemetryLevel = TelemetryLevel.CrashReports;
            IsEssentialSelected = false;
            IsUsageAnalyticsSelected = false;
            ApplyTelemetryLevel();
        }
    }

    partial void OnIsUsageAnalyticsSelectedChanged(bool value)
    {
        if (value)
        {
            TelemetryLevel = TelemetryLevel.UsageAnalytics;
            IsEssentialSelected = false;
            IsCrashReportsSelected = false;
            ApplyTelemetryLevel();
        }
    }

    [RelayCommand]
    private void ViewTelemetryLog()
    {
        try
        {
            // The log lives at a fixed path under the per-user local application data folder, not
            // at a path read from the telemetry service.
            var logPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RenlaRa", "telemetry-log.json");

            if (File.Exists(logPath))
            {
                // UseShellExecute lets the operating system open the JSON file with its default
                // associated application.
                Process.Start(new ProcessStartInfo(logPath) { UseShellExecute = true });
            }
            else
            {
                StatusMessage = "No telemetry log found. No events have been sent.";
            }
        }
        catch
        {
            StatusMessage = "Could not open telemetry log file.";
        }
    }

    [RelayCommand]
    private async Task ExportMyDataAsync()
    {
        if (_telemetryService == null)
        {
            StatusMessage = "Telemetry service not available.";
            return;
        }

        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            // IsBusy stays true across both awaits and is reset in finally, even on failure.
            var data = await _telemetryService.ExportLocalTelemetryLogAsync();
            var exportPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                $"renlara-telemetry-export-{DateTime.Now:yyyyMMdd-HHmmss}.json");

            await File.WriteAllTextAsync(exportPath, data);
            StatusMessage = $"Data exported to: {exportPath}";

            // This opens Explorer with the exported file selected. It runs inside the try, so if
            // it throws, the catch replaces the success message even though the file was already
            // written.
            Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{exportPath}\"")
            {
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            StatusMessage = $"Export failed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void DeleteMyData()
    {
        if (_telemetryService == null)
        {
            StatusMessage = "Telemetry service not available.";
            return;
        }

        try
        {
            _telemetryService.ClearLocalData();
            // Reset locally instead of re-reading the count from the service after clearing.
            LocalLogEventCount = 0;
            StatusMessage = "All local telemetry data has been deleted.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Delete failed: {ex.Message}";
        }
    }

    [RelayCommand]
    private void ViewCrashLogs()
    {
        try
        {
            var crashPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RenlaRa", "logs");

            if (Directory.Exists(crashPath))
            {
                // Shell-executing a directory path opens it in the system file manager.
                Process.Start(new ProcessStartInfo(crashPath) { UseShellExecute = true });
            }
            else
            {
                StatusMessage = "No crash logs folder found.";
            }
        }
        catch
        {
            StatusMessage = "Could not open crash logs folder.";
        }
    }

    [RelayCommand]
    private void ViewPrivacyPolicy()
    {
        try
        {
            // Shell execution of the address hands it to the default browser. Any failure only
            // sets a status message.
            Process.Start(new ProcessStartInfo("https://privacy-policy.example/privacy")
            {
                UseShellExecute = true
            });
        }
        catch
        {
            StatusMessage = "Could not open browser.";
        }
    }
}
