// Stand-in for the Sentry.Serilog package, written from RenlaRa's callers (LoggingConfiguration):
// the settings of the sink that hands Serilog events on to the Sentry SDK.

using Serilog.Events;

namespace Sentry.Serilog;

/// <summary>Settings of the Sentry sink.</summary>
public class SentrySerilogOptions
{
    /// <summary>When not empty, the sink starts the Sentry SDK with this DSN; when empty it only hands
    /// events to an SDK something else has started (with none started, the SDK drops them).</summary>
    public string? Dsn { get; set; }

    /// <summary>Events at or above this level become breadcrumbs.</summary>
    public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;

    /// <summary>Events at or above this level are captured as Sentry events.</summary>
    public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
}
