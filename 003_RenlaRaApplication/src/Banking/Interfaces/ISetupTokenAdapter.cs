using RenlaRa.Application.Banking.Records;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Interfaces;

/// <summary>
/// Extended interface for SimpleFIN adapter providing setup token exchange.
/// Enables exchanging a SimpleFIN Setup Token for a permanent Access URL.
/// </summary>
public interface ISetupTokenAdapter : IBankConnectionAdapter
{
    /// <summary>
    /// Exchanges a SimpleFIN Setup Token for a permanent Access URL with ENTER:TOKEN prefix.
    /// The token can only be used once - each token generates one Access URL.
    /// The returned Access URL should be stored securely as it provides long-term access.
    /// </summary>
    /// <param name="setupTokenUrl">The setup token URL from SimpleFIN Bridge</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Exchange result containing the permanent Access URL on success</returns>
    Task<SetupTokenExchangeResult> ExchangeSetupTokenAsync(string setupTokenUrl, CancellationToken ct = default);

    /// <summary>
    /// Validates that an Access URL is working by testing the connection.
    /// </summary>
    /// <param name="accessUrl">The Access URL to validate</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>True if the Access URL is valid and working, false otherwise</returns>
    Task<bool> ValidateAccessUrlAsync(string accessUrl, CancellationToken ct = default);

    /// <summary>
    /// SimpleFIN Bridge setup portal URL where users can create tokens
    /// </summary>
    string SetupPortalUrl { get; }

    /// <summary>
    /// Instructions for obtaining a setup token
    /// </summary>
    string SetupInstructions { get; }
}

/// <summary>
/// Type of setup token error for categorizing issues.
/// </summary>
public enum SetupTokenErrorType
{
    /// <summary>
    /// Separate members for expired, already used and failed authentication let the UI give a
    /// distinct message for each case.
    /// </summary>
    InvalidUrl,
    InvalidToken,
    ExpiredToken,
    AlreadyUsed,
    NetworkError,
    AuthFailed,
    Unknown
}
