namespace RenlaRa.Desktop.Services;

/// <summary>
/// Anonymous usage analytics service.
/// </summary>
/// <remarks>
/// NEVER send: ledger balances, transaction amounts, financial amounts,
/// account numbers, merchant names, payee names, file paths, or any
/// personally identifiable information.
/// </remarks>
public interface ITelemetryService
{
    Task InitializeAsync();
    void TrackFeatureUsed(string featureName);
    void TrackImportCompleted(string importType);
    /// <summary>
    /// Send only the tier number, never request content or amounts.
    /// </summary>
    void TrackAiTierUsed(int tier);
    void TrackSessionStart();
    void TrackSessionEnd();
    bool IsEnabled { get; }
    void SetEnabled(bool enabled);
    TelemetryLevel Level { get; set; }
    Task<string> ExportLocalTelemetryLogAsync();
    void ClearLocalData();
    int LocalLogEventCount { get; }
}
