using Serilog.Core;
using Serilog.Events;

namespace RenlaRa.Desktop.Services.Logging;

/// <summary>
/// Serilog enricher that adds machine/user identity to every log event.
/// This makes logs searchable by which user/machine/process produced an error.
/// </summary>
public sealed class MachineIdentityEnricher : ILogEventEnricher
{
    // Cache values that don't change during process lifetime
    private static readonly string CachedMachineName = Environment.MachineName;
    /// <summary>
    /// Read once per process, so a later change to these values is not reflected in the logs.
    /// </summary>
    private static readonly string CachedUserName = Environment.UserName;
    private static readonly string CachedAppVersion =
        typeof(MachineIdentityEnricher).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
    private static readonly int CachedProcessId = Environment.ProcessId;

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // AddPropertyIfAbsent keeps a value the caller already set on the event.
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("MachineName", CachedMachineName));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("UserName", CachedUserName));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("AppVersion", CachedAppVersion));
        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ProcessId", CachedProcessId));
    }
}
