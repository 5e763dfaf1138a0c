/*
 * Configures logging through AddRenlaRaLogging and writes one message while an Email property is
 * on the log context. It then scans the renlara-*.log files in LoggingConfiguration.LogDirectory
 * for the line that holds a unique marker, and checks that the property value was replaced.
 */
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Desktop.Services.Logging;
using Serilog;
using Serilog.Context;
using Xunit;

namespace RenlaRa.Tests.Desktop.Services;

/// <summary>
/// The app's Serilog pipeline as AddRenlaRaLogging builds it, read back from its main log file.
/// </summary>
public class LoggingConfigurationTests
{
    [Fact]
    public void A_property_pushed_on_the_log_context_is_written_redacted()
    {
        var previous = Log.Logger;
        var directory = LoggingConfiguration.LogDirectory;
        new ServiceCollection().AddRenlaRaLogging();
        var logger = Log.Logger;
        // Maps each hex character of a new GUID to a letter from a to j ('0' gives 'a', 'f' gives
        // 'g'), so only this run's message contains the marker.
        var marker = new string(Guid.NewGuid().ToString("N").Select(c => (char)('a' + c % 16)).ToArray());
        // Disposing the logger in finally flushes its sinks before the files are read, and the
        // saved global logger is then put back.
        try
        {
            using (LogContext.PushProperty("Email", "jane.doe@example.com"))
                logger.Information("Statement " + marker + " mailed to {Email}");
        }
        finally
        {
            ((IDisposable)logger).Dispose();
            Log.Logger = previous;
        }

        var line = Directory.GetFiles(directory, "renlara-*.log")
            .SelectMany(f =>
            {
                // FileShare.ReadWrite lets a log file be opened while another handle may still
                // hold it for writing.
                using var stream = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return new StreamReader(stream).ReadToEnd().Split('\n');
            })
            .Single(l => l.Contains(marker));
        Assert.DoesNotContain("jane.doe@example.com", line);
        Assert.Contains("[REDACTED]", line);
    }
}
