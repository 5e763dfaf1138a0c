using RenlaRa.Application.Banking.Records;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Interfaces;

/// <summary>
/// Extended interface for providers that use OAuth-style link flows.
/// Supports SimpleFIN Bridge Link Flow with support for account updates when credentials expire.
/// </summary>
public interface ILinkFlowAdapter : IBankConnectionAdapter
{
    /// <summary>
    /// Create a link token to initiate the bank connection flow.
    /// </summary>
    /// <param name="userId">Unique identifier for the current user/device</param>
    /// <param name="ct">Cancellation token</param>
    Task<LinkTokenResult> CreateLinkTokenAsync(
        string userId,
        CancellationToken ct = default);

    /// <summary>
    /// Exchange the public token from the link flow for an access token.
    /// </summary>
    Task<TokenExchangeResult> ExchangePublicTokenAsync(
        string publicToken,
        CancellationToken ct = default);

    /// <summary>
    /// Create a link token for updating an existing connection (e.g., account credentials expired).
    /// Used when re-authentication is needed for one or more accounts.
    /// </summary>
    /// <param name="existingAccessToken">The current access token for the connection</param>
    /// <param name="userId">Unique identifier for the current user/device</param>
    /// <param name="ct">Cancellation token</param>
    Task<LinkTokenResult> CreateLinkTokenForUpdateAsync(
        string existingAccessToken,
        string userId,
        CancellationToken ct = default);
}
