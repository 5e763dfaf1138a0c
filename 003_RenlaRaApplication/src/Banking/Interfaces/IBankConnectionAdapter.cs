using RenlaRa.Application.Banking.Records;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Interfaces;

/// <summary>
/// Core interface for bank connection adapters.
/// Implementations provide provider-specific logic for Plaid, SimpleFIN, Teller, etc.
/// </summary>
public interface IBankConnectionAdapter
{
    /// <summary>The provider this adapter supports</summary>
    BankProvider Provider { get; }

    /// <summary>Test if the current access token is valid and connection is active</summary>
    Task<bool> TestConnectionAsync(string accessToken, CancellationToken ct = default);

    /// <summary>Get list of accounts available through this connection</summary>
    Task<IEnumerable<ExternalAccount>> GetAccountsAsync(string accessToken, CancellationToken ct = default);

    /// <summary>Get transactions for a specific account with optional date filter</summary>
    Task<IEnumerable<ExternalTransaction>> GetTransactionsAsync(
        string accessToken,
        string accountId,
        DateTime? since = null,
        CancellationToken ct = default);

    /// <summary>
    /// Get ALL transactions for ALL accounts in a single API call.
    /// This is more efficient as it leverages the provider's native bulk API.
    /// Returns ExternalTransaction objects with AccountId populated for grouping.
    /// </summary>
    Task<IEnumerable<ExternalTransaction>> GetAllTransactionsAsync(
        string accessToken,
        DateTime? since = null,
        CancellationToken ct = default);
}
