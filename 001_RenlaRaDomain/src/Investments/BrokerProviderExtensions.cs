namespace RenlaRa.Domain.Investments;

/// <summary>
/// Extension methods for BrokerProvider enum.
/// </summary>
public static class BrokerProviderExtensions
{
    /// <summary>
    /// The broker provider name for SnapTrade.
    /// </summary>
    public const string SnapTradeProviderName = "SnapTrade";

    /// <summary>
    /// Determines if a provider name string is SnapTrade.
    /// </summary>
    public static bool IsSnapTrade(this string provider) =>
        provider?.Equals(SnapTradeProviderName, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Gets the display name for the broker provider.
    /// </summary>
    public static string GetDisplayName(this BrokerProvider provider) => provider switch
    {
        BrokerProvider.SnapTrade => "SnapTrade",
        BrokerProvider.Manual => "Manual Import",
        _ => provider.ToString()
    };
}
