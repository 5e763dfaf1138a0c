/*
 * Starts the desktop app in three stages: the Velopack hook runs first and may act on install or
 * uninstall events, then per-user data is moved from the local to the roaming profile and
 * code-page encodings are registered, and finally the Avalonia UI runs until its desktop lifetime
 * ends. The cleanup and migration helpers swallow every exception, so a failed delete or move
 * never stops startup or uninstall.
 */
using System;
using System.Text;
using Avalonia;
using Avalonia.Media;
using Microsoft.Win32;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Logging;

namespace RenlaRa.Desktop;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack must initialize before any other code runs
        try
        {
            // On first run, leftover registry values and folders from an earlier install are
            // removed; before uninstall, the local data folders and registry key are deleted. Any
            // exception from this chain is only printed, so the app still starts.
            Velopack.VelopackApp.Build()
                .SetLogger(new VelopackSerilogLogger())
                .OnFirstRun(v =>
                {
                    CleanupLegacyInstall();
                })
                .OnBeforeUninstallFastCallback(v =>
                {
                    CleanupAppData();
                })
                .Run();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"[Velopack] Non-fatal startup error (app will continue): {ex.Message}");
        }

        // Runs before the UI is built, so the move finishes before the app starts.
        MigrateAppDataToRoaming();
        // Makes Encoding.GetEncoding able to resolve legacy code pages such as Windows-1252, which
        // .NET Core does not include by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        try
        {
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            CrashReportingService.WriteCrashLog(ex);
            // The rethrow keeps the original exception and stack after the crash log is written.
            throw;
        }
    }

    private static void CleanupLegacyInstall()
    {
        try
        {
            // Opened writable because DeleteValue needs write access; if the key is missing it is
            // null and the values are skipped, and DeleteSubKey tolerates the absence.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\RenlaRa", writable: true))
            {
                if (key != null)
                {
                    key.DeleteValue("TelemetryLevel", throwOnMissingValue: false);
                    key.DeleteValue("InstalledVersion", throwOnMissingValue: false);
                    key.DeleteValue("InstallPath", throwOnMissingValue: false);
                }
                Registry.CurrentUser.DeleteSubKey(@"Software\RenlaRa", throwOnMissingSubKey: false);
            }

            var appData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenlaRa");
            CleanupDirectory(System.IO.Path.Combine(appData, "crashes"));
            CleanupDirectory(System.IO.Path.Combine(appData, "sentry-cache"));
            CleanupDirectory(System.IO.Path.Combine(appData, "logs"));
        }
        catch { }
    }

    private static void CleanupAppData()
    {
        try
        {
            var appData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenlaRa");
            CleanupDirectory(System.IO.Path.Combine(appData, "crashes"));
            CleanupDirectory(System.IO.Path.Combine(appData, "sentry-cache"));
            CleanupDirectory(System.IO.Path.Combine(appData, "logs"));
            Registry.CurrentUser.DeleteSubKey(@"Software\RenlaRa", throwOnMissingSubKey: false);
        }
        catch { }
    }

    private static void MigrateAppDataToRoaming()
    {
        try
        {
            var localAppData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenlaRa");
            var roamingAppData = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenlaRa");

            System.IO.Directory.CreateDirectory(roamingAppData);

            // Each folder moves only when it exists locally and not yet in roaming, so existing
            // roaming data is never overwritten. A failed move leaves the source in place, and the
            // next launch tries again.
            var dirsToMove = new[] { "Models", "runtimes", "Attachments", "Statements", "amazon-automation-profile", "statement-fetch-profile", "pdf-service" };
            foreach (var dirName in dirsToMove)
            {
                var source = System.IO.Path.Combine(localAppData, dirName);
                var target = System.IO.Path.Combine(roamingAppData, dirName);
                if (System.IO.Directory.Exists(source) && !System.IO.Directory.Exists(target))
                {
                    try { System.IO.Directory.Move(source, target); }
                    catch { }
                }
            }

            // These files are moved, not copied, under the same rule as the folders.
            var filesToCopy = new[] { "ai-learning.json", "payee-descriptions.json" };
            foreach (var fileName in filesToCopy)
            {
                var source = System.IO.Path.Combine(localAppData, fileName);
                var target = System.IO.Path.Combine(roamingAppData, fileName);
                if (System.IO.File.Exists(source) && !System.IO.File.Exists(target))
                {
                    try { System.IO.File.Move(source, target); }
                    catch { }
                }
            }
        }
        catch { }
    }

    private static void CleanupDirectory(string path)
    {
        // Deletes the whole tree; a missing path does nothing, and errors such as locked files are
        // ignored.
        try { if (System.IO.Directory.Exists(path)) System.IO.Directory.Delete(path, recursive: true); }
        catch { }
    }

    /// <summary>
    /// The default font family points at the Inter font embedded as an Avalonia resource.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            .With(new FontManagerOptions
            {
                DefaultFamilyName = "avares://Avalonia.Fonts.Inter/Assets#Inter",
            });
}
