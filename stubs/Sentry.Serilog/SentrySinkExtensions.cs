// Stand-in for the Sentry.Serilog package, written from RenlaRa's callers (LoggingConfiguration):
// WriteTo.Sentry(options => ...) adds the sink that hands events on to the Sentry SDK.

using Sentry.Serilog;
using Serilog.Configuration;

namespace Serilog;

public static class SentrySinkExtensions
{
    /// <summary>Adds a sink that hands events to the Sentry SDK, set up by <paramref name="configure"/>.</summary>
    public static LoggerConfiguration Sentry(this LoggerSinkConfiguration writeTo, Action<SentrySerilogOptions> configure)
    {
        var options = new SentrySerilogOptions();
        configure(options);
        return writeTo.Sink(new SentrySink(options));
    }
}
