namespace RenlaRa.Domain.Banking;

/// <summary>
/// Provider identifier constants.
/// </summary>
public static class BankProviderExtensions
{
    /// <summary>
    /// SimpleFIN provider name constant.
    /// </summary>
    public const string SimpleFinProviderName = "SimpleFIN";

    /// <summary>
    /// Plaid provider name constant.
    /// </summary>
    public const string PlaidProviderName = "Plaid";

    /// <summary>
    /// Check if a provider string is SimpleFIN.
    /// </summary>
    public static bool IsSimpleFin(this string? provider)
        => provider != null && provider.Equals(SimpleFinProviderName, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Check if a provider string is Plaid.
    /// </summary>
    public static bool IsPlaid(this string? provider)
        => provider != null && provider.Equals(PlaidProviderName, StringComparison.OrdinalIgnoreCase);
}
