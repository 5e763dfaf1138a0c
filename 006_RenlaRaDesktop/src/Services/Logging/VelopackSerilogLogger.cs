/*
 * Forwards Velopack's log calls to the global Serilog logger, translating each level. An
 * unrecognised level is written as Fatal, and every message is tagged with a "[Velopack]" prefix.
 */
using System;
using Serilog;
using Serilog.Events;
using Velopack.Logging;

namespace RenlaRa.Desktop.Services.Logging;

public sealed class VelopackSerilogLogger : IVelopackLogger
{
    public void Log(VelopackLogLevel logLevel, string? message, Exception? exception)
    {
        var serilogLevel = logLevel switch
        {
            VelopackLogLevel.Trace => LogEventLevel.Verbose,
            VelopackLogLevel.Debug => LogEventLevel.Debug,
            VelopackLogLevel.Information => LogEventLevel.Information,
            VelopackLogLevel.Warning => LogEventLevel.Warning,
            VelopackLogLevel.Error => LogEventLevel.Error,
            _ => LogEventLevel.Fatal
        };

        // The message is passed as a property, so braces in it are not parsed as template holes.
        Serilog.Log.Write(serilogLevel, exception, "[Velopack] {Message}", message ?? string.Empty);
    }
}
