// Stand-in for the Sentry.Serilog package, written from RenlaRa's callers (LoggingConfiguration):
// a Serilog sink that hands events on to the Sentry SDK, as breadcrumbs and captured events.

using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog;

/// <summary>Hands Serilog events to the Sentry SDK by their level.</summary>
public sealed class SentrySink : ILogEventSink, IDisposable
{
    private readonly SentrySerilogOptions _options;
    private readonly IDisposable? _sdk;

    public SentrySink(SentrySerilogOptions options)
    {
        _options = options;
        if (!string.IsNullOrWhiteSpace(options.Dsn))
        {
            _sdk = SentrySdk.Init(o => o.Dsn = options.Dsn);
        }
    }

    public void Emit(LogEvent logEvent)
    {
        var message = logEvent.RenderMessage();
        var level = ToSentryLevel(logEvent.Level);

        if (logEvent.Level >= _options.MinimumEventLevel)
        {
            if (logEvent.Exception != null)
            {
                // Only the rendered message goes along as an extra. The Sentry.Serilog sink also
                // copies the log event's properties onto the captured event.
                SentrySdk.CaptureException(logEvent.Exception, scope => scope.SetExtra("message", message));
            }
            else
            {
                SentrySdk.CaptureMessage(message, level);
            }
        }

        if (logEvent.Level >= _options.MinimumBreadcrumbLevel)
        {
            var category = logEvent.Properties.TryGetValue("SourceContext", out var source)
                ? source.ToString().Trim('"')
                : null;
            SentrySdk.AddBreadcrumb(message, category, level: ToBreadcrumbLevel(logEvent.Level));
        }
    }

    public void Dispose() => _sdk?.Dispose();

    private static SentryLevel ToSentryLevel(LogEventLevel level) => level switch
    {
        LogEventLevel.Verbose or LogEventLevel.Debug => SentryLevel.Debug,
        LogEventLevel.Information => SentryLevel.Info,
        LogEventLevel.Warning => SentryLevel.Warning,
        LogEventLevel.Error => SentryLevel.Error,
        _ => SentryLevel.Fatal
    };

    private static BreadcrumbLevel ToBreadcrumbLevel(LogEventLevel level) => level switch
    {
        LogEventLevel.Verbose or LogEventLevel.Debug => BreadcrumbLevel.Debug,
        LogEventLevel.Information => BreadcrumbLevel.Info,
        LogEventLevel.Warning => BreadcrumbLevel.Warning,
        LogEventLevel.Error => BreadcrumbLevel.Error,
        _ => BreadcrumbLevel.Fatal
    };
}
