/*
 * Wraps Sentry crash reporting as an opt-in feature governed by a settings flag, alongside a
 * static writer of local crash files. Initialize starts Sentry only when the setting is on;
 * SetEnabled saves the user's choice and starts or closes the SDK session. The capture methods
 * forward to Sentry only while _isEnabled is true, which a successful InitializeSentry sets and
 * CloseSentry clears. Every outgoing event passes through ScrubPii, which removes machine paths,
 * server name, user data and device context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using Sentry;
using Serilog;

namespace RenlaRa.Desktop.Services;

public class CrashReportingService : ICrashReportingService, IDisposable
{
    private readonly IDesktopSettingsService _settings;
    /// <summary>
    /// Handle returned by SentrySdk.Init; disposing it shuts the SDK session down.
    /// </summary>
    private IDisposable? _sentrySession;
    private bool _isEnabled;
    private bool _disposed;

    public bool IsEnabled => _isEnabled;

    public CrashReportingService(IDesktopSettingsService settings)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    public void Initialize()
    {
        if (!_settings.CrashReportingEnabled)
        {
            Log.Information("Crash reporting is disabled (opt-in). Skipping Sentry initialization.");
            return;
        }

        InitializeSentry();
    }

    public void SetEnabled(bool enabled)
    {
        // Compares against the live state, not the stored setting: if a previous start failed, for
        // example with an empty DSN, _isEnabled is still false and SetEnabled(true) tries again.
        if (enabled == _isEnabled)
        {
            return;
        }

        if (enabled)
        {
            // The preference is saved before starting Sentry, so it persists even if
            // initialization fails.
            _settings.CrashReportingEnabled = true;
            InitializeSentry();
            Log.Information("Crash reporting enabled by user.");
        }
        else
        {
            _settings.CrashReportingEnabled = false;
            CloseSentry();
            Log.Information("Crash reporting disabled by user.");
        }
    }

    public void CaptureException(Exception ex, Dictionary<string, string>? extras = null)
    {
        if (!_isEnabled)
        {
            return;
        }

        // Reporting failures are logged and never thrown back to the caller.
        try
        {
            // Extras are set on a scope used for this one event only.
            SentrySdk.CaptureException(ex, scope =>
            {
                if (extras != null)
                {
                    foreach (var kvp in extras)
                    {
                        scope.SetExtra(kvp.Key, kvp.Value);
                    }
                }
            });
        }
        catch (Exception e)
        {
            Log.Warning(e, "Failed to capture exception in Sentry");
        }
    }

    public void CaptureMessage(string message, SentryLevel level = SentryLevel.Info)
    {
        if (!_isEnabled)
        {
            return;
        }

        try
        {
            SentrySdk.CaptureMessage(message, level);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Failed to capture message in Sentry");
        }
    }

    /// <summary>
    /// Writes a timestamped JSON crash file under local app data and keeps only the newest 50;
    /// every error, including cleanup failures, is swallowed so this never throws.
    /// </summary>
    public static void WriteCrashLog(Exception ex)
    {
        try
        {
            var crashDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RenlaRa", "crashes");
            Directory.CreateDirectory(crashDir);

            // Names have one-second resolution, so a second crash in the same second overwrites
            // the first file.
            var filename = Path.Combine(crashDir, $"crash-{DateTime.UtcNow:yyyyMMdd-HHmmss}.json");
            var payload = new
            {
                Timestamp = DateTime.UtcNow,
                AppVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(),
                Exception = ex.ToString(),
                OS = RuntimeInformation.OSDescription
            };

            var options = new JsonSerializerOptions { WriteIndented = true };
            File.WriteAllText(filename, JsonSerializer.Serialize(payload, options));

            // The yyyyMMdd-HHmmss names sort in time order, so the oldest come first. With 53
            // files, Take(3) deletes the three oldest and 50 remain.
            var files = Directory.GetFiles(crashDir, "crash-*.json").OrderBy(f => f).ToArray();
            foreach (var old in files.Take(Math.Max(0, files.Length - 50)))
            {
                try { File.Delete(old); }
                catch { }
            }
        }
        catch
        {
        }
    }

    private void InitializeSentry()
    {
        // Any earlier session is closed first so re-initializing never leaves two open; this also
        // resets _isEnabled to false until the new start succeeds.
        CloseSentry();

        try
        {
            var dsn = _settings.CrashReportingDsn;
            // With no DSN the method returns with reporting still disabled.
            if (string.IsNullOrWhiteSpace(dsn))
            {
                Log.Warning("Crash reporting DSN is empty. Sentry will not be initialized.");
                return;
            }

            _sentrySession = SentrySdk.Init(options =>
            {
                options.Dsn = dsn;
                // Release prefers the informational version, falls back to the assembly version,
                // then to "unknown".
                options.Release = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";
                options.Environment = "production";
                options.SendDefaultPii = false;
                options.IsGlobalModeEnabled = true;
                options.AttachStacktrace = true;
                options.CacheDirectoryPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "RenlaRa", "sentry-cache");
                options.MaxCacheItems = 50;
                options.SetBeforeSend((sentryEvent, hint) => ScrubPii(sentryEvent));
                options.SetBeforeBreadcrumb((breadcrumb, hint) =>
                {
                    // Breadcrumbs in the sql, file and db categories are dropped before they are
                    // attached to events.
                    if (breadcrumb.Category == "sql" || breadcrumb.Category == "file" || breadcrumb.Category == "db")
                    {
                        return null;
                    }
                    return breadcrumb;
                });
                // Every error event is sent, and performance tracing is off.
                options.SampleRate = 1.0f;
                options.TracesSampleRate = 0.0;
            });

            _isEnabled = true;
            Log.Information("Sentry crash reporting initialized successfully.");
        }
        catch (Exception ex)
        {
            _isEnabled = false;
            Log.Warning(ex, "Failed to initialize Sentry crash reporting");
        }
    }

    private void CloseSentry()
    {
        // Cleared before disposing so captures stop even if disposal throws.
        _isEnabled = false;
        if (_sentrySession != null)
        {
            try
            {
                _sentrySession.Dispose();
            }
            catch
            {
            }
            _sentrySession = null;
        }
    }

    /// <summary>
    /// Changes the event in place and returns the same instance to the SDK.
    /// </summary>
    private static SentryEvent ScrubPii(SentryEvent evt)
    {
        if (evt.SentryExceptions != null)
        {
            foreach (var ex in evt.SentryExceptions)
            {
                if (ex.Stacktrace?.Frames != null)
                {
                    foreach (var frame in ex.Stacktrace.Frames)
                    {
                        frame.FileName = SanitizePath(frame.FileName);
                        // Only the trimmed FileName is kept; the full absolute path is removed.
                        frame.AbsolutePath = null;
                    }
                }
            }
        }

        evt.ServerName = null;
        evt.User = new SentryUser();

        if (evt.Contexts.ContainsKey("device"))
        {
            evt.Contexts.Remove("device");
        }

        return evt;
    }

    /// <summary>
    /// Trims a path to start at the first "src" folder, otherwise at "RenlaRa", otherwise keeps
    /// only the file name. Example: "/build/work/src/App/Main.cs" becomes "src/App/Main.cs".
    /// </summary>
    private static string? SanitizePath(string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        // The OS separator is tried first, then both literal separators, so paths written on
        // another OS still match.
        var srcIndex = path.IndexOf("src" + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        if (srcIndex < 0)
        {
            srcIndex = path.IndexOf("src/", StringComparison.OrdinalIgnoreCase);
        }
        if (srcIndex < 0)
        {
            srcIndex = path.IndexOf("src\\", StringComparison.OrdinalIgnoreCase);
        }

        if (srcIndex >= 0)
        {
            return path.Substring(srcIndex);
        }

        var renlaRaIndex = path.IndexOf("RenlaRa", StringComparison.OrdinalIgnoreCase);
        if (renlaRaIndex >= 0)
        {
            return path.Substring(renlaRaIndex);
        }

        return Path.GetFileName(path);
    }

    /// <summary>
    /// Repeat calls do nothing; the first one closes the Sentry session.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        CloseSentry();
        _disposed = true;
    }
}
