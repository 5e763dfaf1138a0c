using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace RenlaRa.Desktop.Services.Logging;

/// <summary>
/// Builds the Serilog pipeline for the app and exposes the log paths, the runtime level switch and
/// on-disk log file details.
/// </summary>
public static class LoggingConfiguration
{
    public static string LogDirectory
    {
        get
        {
            // Use the user's local application data directory so logs are easy to find
            var baseDir = GetPlatformBasePath();
            return Path.Combine(baseDir, "RenlaRa", "logs");
        }
    }

    /// <summary>
    /// Returns the platform-appropriate base directory for user application data.
    /// </summary>
    private static string GetPlatformBasePath()
    {
        if (OperatingSystem.IsWindows())
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        if (OperatingSystem.IsMacOS())
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Library", "Application Support");
        }

        // Linux and other Unix-like systems
        var xdgDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        // An unset or empty XDG_DATA_HOME falls back to ~/.local/share.
        if (string.IsNullOrEmpty(xdgDataHome))
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
        }

        return xdgDataHome;
    }


    /// <summary>
    /// The trailing hyphen matters: with daily rolling Serilog inserts the date before the
    /// extension, giving names like renlara-20240131.log, which the renlara-*.log search relies on.
    /// </summary>
    public static string MainLogPath => Path.Combine(LogDirectory, "renlara-.log");
    public static string ErrorLogPath => Path.Combine(LogDirectory, "error.log");

    public static IServiceCollection AddRenlaRaLogging(this IServiceCollection services)
    {
        // Ensure the log directory exists
        Directory.CreateDirectory(LogDirectory);

        // Log context properties are added before PII redaction runs, so later enrichers and every
        // sink see the redacted property values.
        var logConfig = new LoggerConfiguration()
            .Enrich.FromLogContext()
            .Enrich.With<PiiRedactionEnricher>()
            .Enrich.With<MachineIdentityEnricher>()
            .Enrich.WithProperty("Application", "RenlaRa");

        // Use a level switch so log level can be changed from the diagnostics UI without restart
        logConfig.MinimumLevel.ControlledBy(LevelSwitch);

        // Override noisy framework categories to warning+ only
        logConfig.MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Warning)
            .MinimumLevel.Override("Microsoft.EntityFrameworkCore.Database.Command", LogEventLevel.Warning)
            .MinimumLevel.Override("Avalonia", LogEventLevel.Warning)
            .MinimumLevel.Override("System.Net.Http", LogEventLevel.Warning);

        // Rolling file sink - main log (limit 50MB per file to prevent unbounded growth)
        logConfig.WriteTo.File(
            MainLogPath,
            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{SourceContext}] {Message:lj}{NewLine}{Exception}",
            rollingInterval: RollingInterval.Day,
            retainedFileCountLimit: 1,
            fileSizeLimitBytes: 52_428_800,
            rollOnFileSizeLimit: true,
            shared: true
        );

        // Separate error log for crash investigation
        logConfig.WriteTo.File(
            ErrorLogPath,
            restrictedToMinimumLevel: LogEventLevel.Error,
            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{SourceContext}]{NewLine}Message: {Message:lj}{NewLine}Exception: {Exception}{NewLine}---{NewLine}",
            rollingInterval: RollingInterval.Infinite,
            retainedFileCountLimit: 1,
            fileSizeLimitBytes: 10_485_760,
            rollOnFileSizeLimit: true,
            shared: true,
            flushToDiskInterval: TimeSpan.FromSeconds(1));

        // Database log store sink for in-app log viewer
        var dbSink = new DatabaseLogSink();
        // Verbose here means the sink takes whatever passes the level switch and the overrides.
        logConfig.WriteTo.Sink(dbSink, LogEventLevel.Verbose);

        // Sentry crash/exception capture sink - only triggers with a configured DSN
        logConfig.WriteTo.Sentry(options =>
        {
            // With an empty DSN no events are sent to Sentry.
            options.Dsn = "";
            options.MinimumBreadcrumbLevel = LogEventLevel.Information;
            options.MinimumEventLevel = LogEventLevel.Error;
        });

        // This assigns the static logger, so calling this method twice replaces the first
        // pipeline.
        Log.Logger = logConfig.CreateLogger();

        // Registered as the same instance the pipeline writes to, so the log viewer reads the live
        // sink.
        services.AddSingleton(dbSink);

        services.AddLogging(builder =>
        {
            builder.ClearProviders();
            // dispose: true lets the container flush and close Log.Logger when the provider is
            // disposed.
            builder.AddSerilog(dispose: true);
        });

        return services;
    }

    /// <summary>
    /// Starts at Information. The category overrides above still cap those sources at Warning
    /// whatever this is set to.
    /// </summary>
    public static LoggingLevelSwitch LevelSwitch { get; } = new(LogEventLevel.Information);

    public static LogFileInfo GetLogFileInfo()
    {
        var info = new LogFileInfo
        {
            LogDirectory = LogDirectory,
            MainLogExists = false,
            ErrorLogExists = false
        };

        if (!Directory.Exists(LogDirectory))
        {
            return info;
        }

        // Find the latest dated log file
        var logFiles = Directory.GetFiles(LogDirectory, "renlara-*.log")
            .OrderByDescending(f => f)
            .ToList();

        if (logFiles.Count > 0)
        {
            info.MainLogExists = true;
            info.MainLogPath = logFiles[0];
            info.MainLogSize = new FileInfo(logFiles[0]).Length;
        }

        if (File.Exists(ErrorLogPath))
        {
            info.ErrorLogExists = true;
            info.ErrorLogPath = ErrorLogPath;
            info.ErrorLogSize = new FileInfo(ErrorLogPath).Length;
        }

        return info;
    }

    /// <summary>
    /// Changes the minimum log level at runtime without restarting the app.
    /// </summary>
    public static void SetMinimumLevel(LogLevel level)
    {
        // Unknown values fall back to Information rather than throwing.
        LevelSwitch.MinimumLevel = level switch
        {
            LogLevel.Verbose => LogEventLevel.Verbose,
            LogLevel.Debug => LogEventLevel.Debug,
            LogLevel.Information => LogEventLevel.Information,
            LogLevel.Warning => LogEventLevel.Warning,
            LogLevel.Error => LogEventLevel.Error,
            _ => LogEventLevel.Information
        };
        // Written after the switch changes, so it is dropped if the new level is above
        // Information.
        Log.Information("Log level changed to {LogLevel}", level);
    }

    /// <summary>
    /// Deletes log files from previous sessions to keep the directory clean.
    /// Only removes old-format files (without date suffix) and files older than today.
    /// </summary>
    private static void DeleteExistingLogs()
    {
        try
        {
            if (!Directory.Exists(LogDirectory))
            {
                return;
            }

            var today = DateTime.Now.ToString("yyyyMMdd");

            foreach (var file in Directory.GetFiles(LogDirectory, "*.log"))
            {
                try
                {
                    var name = Path.GetFileName(file);
                    // Delete old-format logs without date (renlara.log, error.log)
                    // and any logs not from today
                    if (!name.Contains(today))
                    {
                        File.Delete(file);
                    }
                }
                catch
                {
                    // Best effort — file may be locked by another process
                }
            }
        }
        catch
        {
            // Best effort
        }
    }
}

public class LogFileInfo
{
    public string LogDirectory { get; set; } = string.Empty;
    public bool MainLogExists { get; set; }
    public string? MainLogPath { get; set; }
    public long MainLogSize { get; set; }
    public bool ErrorLogExists { get; set; }
    public string? ErrorLogPath { get; set; }
    public long ErrorLogSize { get; set; }
}
