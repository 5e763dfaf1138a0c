// Stand-in for the CountlySDK package, written from RenlaRa's callers; it sends nothing: events and
// sessions are checked against init and consent state and then dropped.

using CountlySDK.CountlyCommon;
using CountlySDK.Entities;

namespace CountlySDK;

/// <summary>Process-wide telemetry entry point.</summary>
public class Countly : CountlyBase
{
    /// <summary>The one instance for the process.</summary>
    public static Countly Instance { get; } = new();

    /// <summary>The configuration Init accepted; null before Init.</summary>
    public CountlyConfig? Config { get; private set; }

    private Countly() { }

    /// <summary>Checks and keeps the configuration. A second call is ignored.</summary>
    public Task Init(CountlyConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);
        if (IsInitialized) return Task.CompletedTask;

        if (string.IsNullOrWhiteSpace(config.serverUrl) || !Uri.TryCreate(config.serverUrl, UriKind.Absolute, out _))
            throw new ArgumentException("serverUrl must be an absolute URL", nameof(config));
        if (string.IsNullOrWhiteSpace(config.appKey))
            throw new ArgumentException("appKey must be set", nameof(config));

        Config = config;
        ConsentRequired = config.consentRequired;
        IsInitialized = true;
        return Task.CompletedTask;
    }

    /// <summary>Starts a session when initialized and sessions are consented to.</summary>
    public Task SessionBegin()
    {
        if (IsInitialized && IsConsentGiven(ConsentFeatures.Sessions))
            IsSessionActive = true;
        return Task.CompletedTask;
    }

    /// <summary>Ends the running session, if any.</summary>
    public Task SessionEnd()
    {
        IsSessionActive = false;
        return Task.CompletedTask;
    }

    /// <summary>Records one occurrence of an event; false when not initialized or not consented.</summary>
    public static Task<bool> RecordEvent(string key) => RecordEvent(key, 1, null);

    /// <summary>
    /// Records an event with a count and segments. Nothing is sent: the answer only says whether
    /// the event would have been accepted.
    /// </summary>
    public static Task<bool> RecordEvent(string key, int count, Segmentation? segmentation)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);
        var accepted = Instance.IsInitialized
                       && count > 0
                       && Instance.IsConsentGiven(ConsentFeatures.Events);
        return Task.FromResult(accepted);
    }
}
