/*
 * Contract for bank connections: validating a setup token, creating a connection from an access
 * token plus account mappings, syncing one or every connection with optional progress reports, and
 * removing or refreshing connections.
 */
using RenlaRa.Application.Banking.Records;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Service for managing bank connections and syncing transactions.
/// </summary>
public interface IBankSyncService
{
    Task<IReadOnlyList<BankConnectionInfo>> GetConnectionsAsync();
    Task<TokenValidationResult> ValidateTokenAsync(string setupToken);
    Task<BankConnectionInfo> CreateConnectionAsync(string accessToken, IEnumerable<AccountMappingInfo> accountMappings);
    Task<SyncResultInfo> SyncConnectionAsync(Guid connectionId, IProgress<SyncProgressInfo>? progress = null);
    Task<IReadOnlyList<SyncResultInfo>> SyncAllConnectionsAsync(IProgress<SyncProgressInfo>? progress = null);
    Task RemoveConnectionAsync(Guid connectionId);

    DateTime? GetLastSyncTime();
    SyncSettings GetSyncSettings();
    Task UpdateSyncSettingsAsync(SyncSettings settings);

    /// <summary>
    /// Takes a fresh setup token for an existing connection id, while ValidateTokenAsync and
    /// CreateConnectionAsync handle new connections.
    /// </summary>
    Task<TokenRefreshResult> RefreshTokenAsync(Guid connectionId, string newSetupToken);
    Task ResolveDuplicatesAsync(IEnumerable<DuplicateResolutionInfo> resolutions);

    GlobalSyncStatus GetGlobalSyncStatus();
}
