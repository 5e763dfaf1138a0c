/*
 * Declares Sentry-based crash reporting of exceptions with optional string extras and of messages
 * at a SentryLevel defaulting to Info.
 */
using Sentry;

namespace RenlaRa.Desktop.Services;

public interface ICrashReportingService
{
    void Initialize();
    void CaptureException(Exception ex, Dictionary<string, string>? extras = null);
    void CaptureMessage(string message, SentryLevel level = SentryLevel.Info);
    bool IsEnabled { get; }
    void SetEnabled(bool enabled);
}
