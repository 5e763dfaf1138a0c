/*
 * Builds the data and commands behind an About page: version strings for the app, runtime, UI
 * framework and storage, data and log folder paths with the current log size, and the operating
 * system. The constructor fills these once and starts a background fetch of release notes that
 * runs only when the app version differs from the last one recorded in settings. Commands check
 * for updates through the update service, show the license dialog read-only, and hand URLs and
 * folder paths to the operating system shell. Both injected services are optional, and each path
 * that uses one checks it for null first.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// ViewModel for the About section in Settings.
/// </summary>
public partial class AboutViewModel : ViewModelBase
{
    /// <summary>
    /// Null when not supplied; CheckForUpdatesAsync then reports that no update service is
    /// available instead of calling it.
    /// </summary>
    private readonly IUpdateService? _updateService;
    /// <summary>
    /// Null when not supplied; LoadReleaseNotesAsync then returns at once, so no release notes are
    /// fetched and no version is recorded as seen.
    /// </summary>
    private readonly IDesktopSettingsService? _settingsService;

    /// <summary>
    /// Set for the whole update check, including the 8-second display delay, and used as a re-entry
    /// guard.
    /// </summary>
    [ObservableProperty]
    private bool _isCheckingForUpdates;

    [ObservableProperty]
    private string? _updateStatusMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReleaseNotes))]
    private string? _releaseNotes;

    /// <summary>
    /// False for null, empty or whitespace-only notes.
    /// </summary>
    public bool HasReleaseNotes => !string.IsNullOrWhiteSpace(ReleaseNotes);

    /// <summary>
    /// Application version (from assembly).
    /// </summary>
    public string Version { get; }

    /// <summary>
    /// .NET runtime version.
    /// </summary>
    public string DotNetVersion { get; }

    /// <summary>
    /// Avalonia UI version.
    /// </summary>
    public string AvaloniaVersion { get; }

    /// <summary>
    /// SQLite version used for storage.
    /// </summary>
    public string SQLiteVersion { get; }

    /// <summary>
    /// Documentation URL.
    /// </summary>
    public string DocumentationUrl => "https://valsalin.example/docs";

    /// <summary>
    /// Website URL.
    /// </summary>
    public string WebsiteUrl => "https://valsalin.example";

    /// <summary>
    /// Data storage location.
    /// </summary>
    public string DataLocation { get; }

    /// <summary>
    /// Log files location.
    /// </summary>
    public string LogLocation { get; }

    /// <summary>
    /// Log file status (size or "No log file found").
    /// </summary>
    public string LogFileStatus { get; private set; }

    /// <summary>
    /// Operating system description.
    /// </summary>
    public string OperatingSystem { get; }

    /// <summary>
    /// Application license type.
    /// </summary>
    public string License => "Proprietary";

    /// <summary>
    /// Copyright information.
    /// </summary>
    public string Copyright => $"Copyright © {DateTime.Now.Year} ValsaLin, LLC";

    public AboutViewModel(IUpdateService? updateService = null, IDesktopSettingsService? settingsService = null)
    {
        _updateService = updateService;
        _settingsService = settingsService;
        // Version reads this assembly's attributes, so it reports the assembly that contains this
        // view model.
        var assembly = Assembly.GetExecutingAssembly();

        var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrEmpty(informationalVersion))
        {
            // InformationalVersion can be "0.6.0+commitsha" or just "0.6.0"
            var plusIndex = informationalVersion.IndexOf('+');
            // For "0.6.0+abc", IndexOf returns 5 and Substring(0, 5) gives "0.6.0"; a '+' at index
            // 0 fails the > 0 test and the whole string is kept.
            Version = plusIndex > 0 ? informationalVersion.Substring(0, plusIndex) : informationalVersion;
        }
        else
        {
            var version = assembly.GetName().Version;
            Version = version != null ? $"{version.Major}.{version.Minor}.{version.Build}" : "0.1.0";
        }

        DotNetVersion = RuntimeInformation.FrameworkDescription;
        AvaloniaVersion = GetAvaloniaVersion();
        // A fixed string, not read at runtime.
        SQLiteVersion = "3.45.0"; // Approximate - Microsoft.Data.Sqlite version

        var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // Path under the user's roaming application data folder; OpenDataFolder creates it on
        // demand.
        DataLocation = System.IO.Path.Combine(appDataPath, "RenlaRa");
        LogLocation = Desktop.Services.Logging.LoggingConfiguration.LogDirectory;
        // Read once here; LogFileStatus has a private setter, but this is the only place it is
        // set.
        LogFileStatus = GetLogFileStatus();

        OperatingSystem = $"{RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})";

        // Not awaited, so it finishes after construction; its own catch keeps failures from
        // escaping into the caller.
        LoadReleaseNotesAsync();
    }

    private string GetLogFileStatus()
    {
        try
        {
            var logInfo = Desktop.Services.Logging.LoggingConfiguration.GetLogFileInfo();
            if (logInfo.MainLogExists)
            {
                // Bytes to kilobytes with one decimal, so 1536 bytes gives "Active (1.5 KB)".
                var sizeKb = logInfo.MainLogSize / 1024.0;
                return $"Active ({sizeKb:N1} KB)";
            }
            return "No log file found";
        }
        catch
        {
            // Any failure while reading log info becomes a status string, so the constructor never
            // throws from here.
            return "Unable to check";
        }
    }

    private static string GetAvaloniaVersion()
    {
        try
        {
            var assemblyVersion = typeof(Avalonia.Application).Assembly.GetName().Version;
            // Same major.minor.build format as Version; the fixed string is returned when no
            // version is found or the lookup throws.
            return assemblyVersion != null ? $"{assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build}" : "11.2.0";
        }
        catch
        {
            return "11.2.0";
        }
    }

    /// <summary>
    /// Fetches a release list and copies the notes whose version matches Version into ReleaseNotes,
    /// then records Version as seen so the fetch is skipped on later loads.
    /// </summary>
    private async Task LoadReleaseNotesAsync()
    {
        try
        {
            if (_settingsService is null)
            {
                return;
            }

            // The comparison ignores case, so notes are fetched only on the first load after the
            // version changes.
            if (string.Equals(_settingsService.LastSeenVersion, Version, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            using var httpClient = new HttpClient();
            // A 10-second cap on the request, after which the timeout exception is caught below
            // and nothing is recorded.
            httpClient.Timeout = TimeSpan.FromSeconds(10);

            var response = await httpClient.GetAsync("https://valsalin.example/api/releases");
            if (!response.IsSuccessStatusCode)
            {
                return;
            }

            var json = await response.Content.ReadAsStringAsync();
            using var document = JsonDocument.Parse(json);

            // Two response shapes are accepted: an object with a "releases" array, or a bare array
            // of releases.
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("releases", out var releases))
            {
                foreach (var release in releases.EnumerateArray())
                {
                    if (release.TryGetProperty("version", out var versionElement) &&
                        string.Equals(versionElement.GetString(), Version, StringComparison.OrdinalIgnoreCase))
                    {
                        if (release.TryGetProperty("releaseNotes", out var notesElement) &&
                            notesElement.ValueKind == JsonValueKind.String)
                        {
                            ReleaseNotes = notesElement.GetString();
                        }
                        // Stops at the first entry whose version matches, even if it has no string
                        // "releaseNotes".
                        break;
                    }
                }
            }
            else if (document.RootElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var release in document.RootElement.EnumerateArray())
                {
                    if (release.TryGetProperty("version", out var versionElement) &&
                        string.Equals(versionElement.GetString(), Version, StringComparison.OrdinalIgnoreCase))
                    {
                        if (release.TryGetProperty("releaseNotes", out var notesElement) &&
                            notesElement.ValueKind == JsonValueKind.String)
                        {
                            ReleaseNotes = notesElement.GetString();
                        }
                        break;
                    }
                }
            }

            // Reached after any successful response, also when no entry matched, so a version
            // absent from the list is still marked seen; failed requests and exceptions skip this,
            // so the fetch is tried again next time.
            _settingsService.LastSeenVersion = Version;
        }
        catch
        {
            // Ignore release notes errors.
        }
    }

    [RelayCommand]
    private async Task CheckForUpdatesAsync()
    {
        // Returns at once if a check is running or its result message is still within its 8-second
        // display.
        if (IsCheckingForUpdates)
        {
            return;
        }

        IsCheckingForUpdates = true;
        // Clears any earlier message, including an error, before the new check.
        UpdateStatusMessage = null;

        try
        {
            if (_updateService is null)
            {
                UpdateStatusMessage = "Update service not available.";
                return;
            }

            if (!_updateService.IsInstalled)
            {
                // Returned when the update service reports that the app is not installed, so no
                // check is made.
                UpdateStatusMessage = "Updates are only available for installed versions. Running from source/IDE.";
                return;
            }

            var result = await _updateService.CheckForUpdatesAsync();

            // A null result is treated the same as no update available.
            if (result?.IsAvailable == true)
            {
                // The message is cleared after 8 seconds; the error message in the catch block is
                // not cleared.
                UpdateStatusMessage = $"Version {result.Version} is available!";
                // Auto-hide after 8 seconds for "Update Available!"
                await Task.Delay(8000);
                UpdateStatusMessage = null;
            }
            else
            {
                UpdateStatusMessage = "You're running the latest version!";
                // Auto-hide after 8 seconds for "Latest version" message
                await Task.Delay(8000);
                UpdateStatusMessage = null;
            }
        }
        catch (Exception ex)
        {
            UpdateStatusMessage = $"Failed to check for updates: {ex.Message}";
        }
        finally
        {
            // Runs on every path, including the early returns, so the guard above is always
            // released.
            IsCheckingForUpdates = false;
        }
    }

    [RelayCommand]
    private async Task ViewLicenseAgreementAsync()
    {
        try
        {
            // Get the desktop settings service from the App's service provider
            var settingsService = App.GetService<IDesktopSettingsService>();
            if (settingsService == null)
                return;

            // Create the EULA dialog in view-only mode
            var eulaViewModel = new EulaDialogViewModel(settingsService)
            {
                IsViewOnly = true
            };
            
            var eulaDialog = new Views.Setup.EulaDialog
            {
                DataContext = eulaViewModel
            };

            // Show the dialog as a modal
            if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop
                && desktop.MainWindow != null)
            {
                // The dialog is only shown when the app runs with a classic desktop lifetime that
                // has a main window; otherwise it is built but never displayed.
                await eulaDialog.ShowDialog(desktop.MainWindow);
            }
        }
        catch
        {
            // Silently fail - not critical
        }
    }

    [RelayCommand]
    private void OpenWebsite()
    {
        OpenUrl(WebsiteUrl);
    }

    [RelayCommand]
    private void OpenDocumentation()
    {
        OpenUrl(DocumentationUrl);
    }

    [RelayCommand]
    private void OpenChangelog()
    {
        OpenUrl("https://valsalin.example/changelog");
    }

    [RelayCommand]
    private void ReportIssue()
    {
        // Appends "/support" to the website address.
        OpenUrl(WebsiteUrl + "/support");
    }

    [RelayCommand]
    private void OpenDataFolder()
    {
        try
        {
            // Ensure directory exists
            System.IO.Directory.CreateDirectory(DataLocation);
            
            // Open in File Explorer
            Process.Start(new ProcessStartInfo
            {
                FileName = DataLocation,
                UseShellExecute = true
            });
        }
        catch
        {
            // Silently fail - not critical
        }
    }

    [RelayCommand]
    private void OpenLogFolder()
    {
        try
        {
            // Ensure directory exists
            System.IO.Directory.CreateDirectory(LogLocation);
            
            // Open in File Explorer
            Process.Start(new ProcessStartInfo
            {
                FileName = LogLocation,
                UseShellExecute = true
            });
        }
        catch
        {
            // Silently fail - not critical
        }
    }

    /// <summary>
    /// Gives the URL to the OS shell so the default handler opens it; any failure is caught and
    /// ignored.
    /// </summary>
    private static void OpenUrl(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch
        {
            // Silently fail - not critical
        }
    }
}
