namespace RenlaRa.Desktop.Services;

/// <summary>
/// Simple account info for broker account mapping dialog (not app-wide).
/// </summary>
public record BrokerSyncAccountInfo(
    string ExternalId,      // SnapTrade account ID
    string DisplayName,     // Display name for UI
    Guid InternalAccountId, // Mapped internal account ID
    Guid LinkedAccountId    // LinkedInvestmentAccount ID for API call
);
