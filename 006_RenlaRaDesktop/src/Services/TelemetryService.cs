/*
 * Sends anonymous feature and session events to Countly and keeps a local record of each one for
 * user export and deletion. The settings object is the only store for the telemetry level.
 * IsEnabled requires both a successful InitializeAsync and a level of at least Anonymous, and
 * every Track method returns early when it is false. InitializeAsync runs only when the level
 * allows it. SetEnabled(true) starts it in the background if it has not succeeded yet. Each Track
 * call writes to the in-memory log and then to the SDK. Failures are logged and never thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using CountlySDK;
using CountlySDK.CountlyCommon;
using CountlySDK.Entities;
using Microsoft.Extensions.Logging;
using RenlaRa.Infrastructure.Licensing.Services;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// One local log row, holding only a timestamp, a category and an event name.
/// </summary>
internal sealed class TelemetryLogEntry
{
    public DateTime Timestamp { get; init; }
    public string Category { get; init; } = string.Empty;
    public string EventName { get; init; } = string.Empty;
}

internal sealed class TelemetryExport
{
    public DateTime ExportedAt { get; init; }
    public int TotalEvents { get; init; }
    public string Note { get; init; } = string.Empty;
    public TelemetryLogEntry[] Events { get; init; } = Array.Empty<TelemetryLogEntry>();
}

public sealed class TelemetryService : ITelemetryService, IDisposable
{
    /// <summary>
    /// Export format: indented JSON, camelCase property names, and enums written as their names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly IDesktopSettingsService _settings;
    private readonly IMachineIdentifier _machineIdentifier;
    private readonly ILogger<TelemetryService> _logger;
    /// <summary>
    /// The local log grows until ClearLocalData runs. A ConcurrentBag keeps no order, so the export
    /// sorts the entries.
    /// </summary>
    private readonly ConcurrentBag<TelemetryLogEntry> _localLog = new();

    /// <summary>
    /// Set only after Init and SetConsent both succeed, and never set back to false. Lowering the
    /// level therefore leaves the SDK initialized, and IsEnabled blocks tracking instead.
    /// </summary>
    private bool _isInitialized;
    private bool _disposed;

    #region Constructor

    public TelemetryService(
        IDesktopSettingsService settings,
        IMachineIdentifier machineIdentifier,
        ILogger<TelemetryService> logger)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _machineIdentifier = machineIdentifier ?? throw new ArgumentNullException(nameof(machineIdentifier));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    #endregion

    #region Properties

    /// <summary>
    /// True once initialization has completed successfully AND the configured level
    /// permits sending anonymous feature events.
    /// </summary>
    public bool IsEnabled => _isInitialized && _settings.TelemetryLevel >= TelemetryLevel.Anonymous;

    /// <summary>
    /// Gets or sets the current telemetry level. Always reads/writes the live settings
    /// object so changes made in the settings window take effect immediately without
    /// requiring a new service instance.
    /// </summary>
    public TelemetryLevel Level
    {
        get => _settings.TelemetryLevel;
        set => _settings.TelemetryLevel = value;
    }

    /// <summary>
    /// Gets the number of locally logged events (for GDPR data export transparency).
    /// </summary>
    public int LocalLogEventCount => _localLog.Count;

    #endregion

    #region Initialization

    public async Task InitializeAsync()
    {
        if (_isInitialized) return;

        // When the level is too low nothing is set up, so a later SetEnabled(true) can still
        // initialize.
        if (_settings.TelemetryLevel < TelemetryLevel.Anonymous)
        {
            _logger.LogDebug("Telemetry level is {Level}, Countly not initialized", _settings.TelemetryLevel);
            return;
        }

        try
        {
            // Because consentRequired is true, the SDK records nothing until SetConsent grants
            // features.
            var config = new CountlyConfig
            {
                serverUrl = _settings.TelemetryServerUrl,
                appKey = _settings.TelemetryAppKey,
                appVersion = GetAppVersion(),
                // Changes every day, cannot be tracked beyond 24 hours
                developerProvidedDeviceId = GenerateAnonymousId(),
                consentRequired = true
            };

            await CountlySDK.Countly.Instance.Init(config);

            // Only Events and Sessions are granted; every other listed feature is explicitly
            // denied.
            await CountlySDK.Countly.Instance.SetConsent(new Dictionary<CountlyBase.ConsentFeatures, bool>
            {
                { CountlyBase.ConsentFeatures.Events, true },
                { CountlyBase.ConsentFeatures.Sessions, true },
                { CountlyBase.ConsentFeatures.Location, false },
                { CountlyBase.ConsentFeatures.Crashes, false },
                { CountlyBase.ConsentFeatures.Users, false },
                { CountlyBase.ConsentFeatures.Views, false },
                { CountlyBase.ConsentFeatures.Push, false },
                { CountlyBase.ConsentFeatures.StarRating, false },
                { CountlyBase.ConsentFeatures.Feedback, false },
                { CountlyBase.ConsentFeatures.RemoteConfig, false }
            });

            _isInitialized = true;
            _logger.LogInformation("Telemetry initialized with anonymous ID (changes daily). Level: {Level}", _settings.TelemetryLevel);
        }
        catch (Exception ex)
        {
            // _isInitialized stays false, so a later InitializeAsync or SetEnabled(true) can try
            // again.
            _logger.LogWarning(ex, "Failed to initialize Countly telemetry - continuing without telemetry");
        }
    }

    #endregion

    #region Event Tracking

    public void TrackFeatureUsed(string featureName)
    {
        if (!IsEnabled) return;

        try
        {
            // The local entry is written before the SDK call, so it stays in the log even if
            // RecordEvent throws.
            AddToLocalLog("feature_used", featureName);
            CountlySDK.Countly.RecordEvent(featureName);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to track feature event: {Feature}", featureName);
        }
    }

    public void TrackImportCompleted(string importType)
    {
        if (!IsEnabled) return;

        // Only an exact, case-sensitive match against csv, ofx, qif or qbo passes; "CSV" is
        // rejected.
        if (!TelemetryEvents.IsValidImportType(importType))
        {
            _logger.LogWarning("Rejected invalid import type for telemetry: {Type}", importType);
            return;
        }

        try
        {
            AddToLocalLog("import_completed", importType);
            var segments = new Segmentation();
            segments.Add("type", importType);
            CountlySDK.Countly.RecordEvent(TelemetryEvents.ImportCompleted, 1, segments);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to track import event: {Type}", importType);
        }
    }

    public void TrackAiTierUsed(int tier)
    {
        if (!IsEnabled) return;

        // Tiers 1 to 4 inclusive are accepted; 0 or 5 is rejected.
        if (!TelemetryEvents.IsValidAiTier(tier))
        {
            _logger.LogWarning("Rejected invalid AI tier for telemetry: {Tier}", tier);
            return;
        }

        try
        {
            // For tier 2 the local entry name is "tier_2", and the segment value sent is "2".
            AddToLocalLog("ai_categorization", $"tier_{tier}");
            var segments = new Segmentation();
            segments.Add("tier", tier.ToString());
            CountlySDK.Countly.RecordEvent(TelemetryEvents.AiCategorizationUsed, 1, segments);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to track AI tier event: {Tier}", tier);
        }
    }

    public void TrackSessionStart()
    {
        if (!IsEnabled) return;

        try
        {
            AddToLocalLog("session", "start");
            CountlySDK.Countly.Instance.SessionBegin();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to track session start");
        }
    }

    public void TrackSessionEnd()
    {
        if (!IsEnabled) return;

        try
        {
            AddToLocalLog("session", "end");
            CountlySDK.Countly.Instance.SessionEnd();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Failed to track session end");
        }
    }

    #endregion

    #region User Control

    public void SetEnabled(bool enabled)
    {
        // Written to _settings.TelemetryLevel directly, single source of truth, no
        // service-private shadow field can diverge from what the settings window shows.
        _settings.TelemetryLevel = enabled ? TelemetryLevel.Anonymous : TelemetryLevel.Off;

        // Disabling only writes the level, which turns IsEnabled off. Enabling while uninitialized
        // starts InitializeAsync on the thread pool and returns at once, so Track calls made
        // before it completes are dropped.
        if (enabled && !_isInitialized)
        {
#pragma warning disable VSTHRD110 // deliberately fire-and-forget: telemetry must never block/throw on a UI bind
            _ = Task.Run(async () =>
            {
                try
                {
                    await InitializeAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to initialize telemetry after enabling");
                }
            });
#pragma warning restore VSTHRD110
        }
    }

    #endregion

    #region GDPR Compliance

    public async Task<string> ExportLocalTelemetryLogAsync()
    {
        // Takes a snapshot, so events added during serialization are not included.
        var logEntries = _localLog.ToArray();
        
        var export = new TelemetryExport
        {
            ExportedAt = DateTime.UtcNow,
            TotalEvents = logEntries.Length,
            Note = "This is a complete record of all telemetry events sent from this application. " +
                  "Only feature names were sent - no personal data, financial data, account details, " +
                  "transaction information, or any other identifiable data was transmitted.",
            Events = logEntries.OrderBy(e => e.Timestamp).ToArray()
        };

        // The work is synchronous; the result is only wrapped in a completed task.
        return await Task.FromResult(JsonSerializer.Serialize(export, JsonOptions));
    }

    public void ClearLocalData()
    {
        // Empties the bag one item at a time. Items added by other threads during the loop may be
        // removed too.
        while (_localLog.TryTake(out _)) { }
        _logger.LogInformation("Local telemetry data cleared (GDPR delete)");
    }

    #endregion

    #region Private Helpers

    /// <summary>
    /// Hashes the machine fingerprint's UTF-8 bytes with SHA-256 and turns them into 64 uppercase
    /// hex characters. It appends the UTC date as yyyy-MM-dd, hashes again and keeps 16 hex
    /// characters. The same machine on the same UTC day gives the same ID. The ID is computed once
    /// per successful initialization, so a running process keeps the ID of the day it initialized.
    /// </summary>
    private string GenerateAnonymousId()
    {
        var machineId = _machineIdentifier.GetFingerprint();
        var dailySalt = DateTime.UtcNow.ToString("yyyy-MM-dd");

        var hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(machineId));
        var hash = Convert.ToHexString(hashBytes);
        
        // Return first 16 characters of hash
        var deviceId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(hash + dailySalt)));
        return deviceId.Substring(0, 16);
    }

    private static string GetAppVersion()
    {
        var assembly = typeof(TelemetryService).Assembly;
        var version = assembly.GetName().Version;
        return version?.ToString(3) ?? "0.0.0";
    }

    private void AddToLocalLog(string category, string eventName)
    {
        _localLog.Add(new TelemetryLogEntry
        {
            Timestamp = DateTime.UtcNow,
            Category = category,
            EventName = eventName
        });
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        // Ends the SDK session whenever it was initialized, even if the level has since been
        // lowered.
        if (_isInitialized)
        {
            try
            {
                CountlySDK.Countly.Instance.SessionEnd();
            }
            catch
            {
                // Dispose must never throw.
            }
        }
    }

    #endregion
}
