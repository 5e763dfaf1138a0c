using RenlaRa.Application.Banking.Records;

namespace RenlaRa.Application.Banking.Interfaces;

/// <summary>
/// Result of exchanging a setup token for an access URL.
/// </summary>
/// <param name="Success">Whether the exchange succeeded.</param>
/// <param name="AccessUrl">The access URL for the linked account.</param>
/// <param name="DiscoveredAccounts">Accounts discovered from the setup token.</param>
/// <param name="ErrorMessage">Human-readable error if the exchange failed.</param>
/// <param name="ErrorType">Machine-readable error classification.</param>
public record SetupTokenExchangeResult(
    bool Success,
    string? AccessUrl = null,
    IReadOnlyList<ExternalAccount>? DiscoveredAccounts = null,
    string? ErrorMessage = null,
    SetupTokenErrorType? ErrorType = null)
{
    /// <summary>Creates a successful exchange result.</summary>
    public static SetupTokenExchangeResult Succeeded(
        string accessUrl,
        IReadOnlyList<ExternalAccount> accounts)
        => new(Success: true, AccessUrl: accessUrl, DiscoveredAccounts: accounts);

    /// <summary>Creates a failed exchange result.</summary>
    public static SetupTokenExchangeResult Failed(
        string errorMessage,
        SetupTokenErrorType errorType = SetupTokenErrorType.Unknown)
        => new(Success: false, ErrorMessage: errorMessage, ErrorType: errorType);
}
