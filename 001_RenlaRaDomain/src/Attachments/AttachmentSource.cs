using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Attachments;

/// <summary>
/// Represents a linked file source that can be synced from (cloud or local)
/// </summary>
public class AttachmentSource : Entity<AttachmentSourceId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private AttachmentSource() : base() { } // EF Core

    public AttachmentSource(
        AttachmentSourceId id,
        CloudProvider provider,
        string folderPath,
        string displayName,
        string syncSubfolder = "RenlaRa",
        bool autoSyncEnabled = true,
        bool reviewRequired = true,
        string? accessToken = null,
        string? refreshToken = null,
        DateTime? tokenExpiresAt = null,
        string? externalAccountId = null,
        string? externalAccountEmail = null)
        : base(id)
    {
        // Folder path and display name are not validated.
        Provider = provider;
        FolderPath = folderPath;
        DisplayName = displayName;
        SyncSubfolder = syncSubfolder;
        AutoSyncEnabled = autoSyncEnabled;
        ReviewRequired = reviewRequired;

        // Set OAuth fields if provided (for cloud providers)
        if (accessToken != null)
        {
            // The token is stored exactly as given; whatever is passed in is what ends up in the
            // "Encrypted" column.
            AccessTokenEncrypted = accessToken;
            RefreshTokenEncrypted = refreshToken;
            TokenExpiresAt = tokenExpiresAt;
            ExternalAccountId = externalAccountId;
            ExternalAccountEmail = externalAccountEmail;
            // Only a non-null access token marks the source as connected; the refresh token and
            // expiry are ignored without one.
            IsConnected = true;
        }
    }

    public CloudProvider Provider { get; private set; }
    public string FolderPath { get; private set; } = null!;
    public string DisplayName { get; private set; } = null!;
    /// <summary>
    /// The default must match the constructor's default subfolder.
    /// </summary>
    public string SyncSubfolder { get; private set; } = "RenlaRa";

    /// <summary>
    /// Auto-sync enabled for this source
    /// </summary>
    public bool AutoSyncEnabled { get; private set; } = true;

    /// <summary>
    /// Auto-sync enabled for this source (canonical name used in migrations/queries)
    /// </summary>
    public bool IsAutoSyncEnabled => AutoSyncEnabled;

    /// <summary>
    /// Whether new files require user review before linking
    /// </summary>
    public bool ReviewRequired { get; private set; } = true;

    /// <summary>
    /// Last successful sync timestamp
    /// </summary>
    public DateTime? LastSyncedAt { get; private set; }

    /// <summary>
    /// Last sync error message (if any)
    /// </summary>
    public string? LastSyncError { get; private set; }

    // === Cloud OAuth Properties ===

    /// <summary>
    /// Encrypted OAuth access token for cloud providers
    /// </summary>
    public string? AccessTokenEncrypted { get; private set; }

    /// <summary>
    /// Encrypted OAuth refresh token for cloud providers
    /// </summary>
    public string? RefreshTokenEncrypted { get; private set; }

    /// <summary>
    /// When the access token expires
    /// </summary>
    public DateTime? TokenExpiresAt { get; private set; }

    /// <summary>
    /// External account identifier (e.g., Google Drive ID, MS account ID)
    /// </summary>
    public string? ExternalAccountId { get; private set; }

    /// <summary>
    /// External account email (e.g., user's email in cloud storage)
    /// </summary>
    public string? ExternalAccountEmail { get; private set; }

    /// <summary>
    /// Delta token for incremental cloud sync
    /// </summary>
    public string? DeltaToken { get; private set; }

    /// <summary>
    /// Whether cloud connection is active and valid
    /// </summary>
    public bool IsConnected { get; private set; }

    /// <summary>
    /// Checks if this is a cloud-based source
    /// </summary>
    public bool IsCloudSource => Provider is CloudProvider.GoogleDrive or CloudProvider.OneDrive;

    /// <summary>
    /// Checks if OAuth tokens are expired
    /// </summary>
    public bool IsTokenExpired => TokenExpiresAt.HasValue && TokenExpiresAt.Value <= DateTime.UtcNow;

    /// <summary>
    /// Stores OAuth tokens after authentication
    /// </summary>
    public void SetOAuthTokens(
        string accessToken,
        string refreshToken,
        DateTime expiresAt,
        string accountId,
        string? accountEmail)
    {
        // Re-authentication replaces every token field and clears any previous sync error.
        AccessTokenEncrypted = accessToken;
        RefreshTokenEncrypted = refreshToken;
        TokenExpiresAt = expiresAt;
        ExternalAccountId = accountId;
        ExternalAccountEmail = accountEmail;
        IsConnected = true;
        LastSyncError = null;
    }

    /// <summary>
    /// Updates access token after refresh
    /// </summary>
    public void UpdateAccessToken(string accessToken, DateTime expiresAt)
    {
        // The refresh token and account identity are kept as they are.
        AccessTokenEncrypted = accessToken;
        TokenExpiresAt = expiresAt;
        LastSyncError = null;
    }

    /// <summary>
    /// Disconnects from cloud provider
    /// </summary>
    public void Disconnect()
    {
        // LastSyncError and DeltaToken are kept, so a reconnect resumes from the old delta token.
        AccessTokenEncrypted = null;
        RefreshTokenEncrypted = null;
        TokenExpiresAt = null;
        ExternalAccountId = null;
        ExternalAccountEmail = null;
        IsConnected = false;
        LastSyncedAt = null;
    }

    /// <summary>
    /// Disables auto-sync for this source
    /// </summary>
    public void DisableAutoSync()
    {
        // ReviewRequired is left unchanged.
        AutoSyncEnabled = false;
    }

    /// <summary>
    /// Updates display name
    /// </summary>
    public void SetDisplayName(string displayName)
    {
        DisplayName = displayName;
    }

    /// <summary>
    /// Updates folder path
    /// </summary>
    public void SetFolderPath(string folderPath)
    {
        FolderPath = folderPath;
    }

    /// <summary>
    /// Sets some boolean settings
    /// </summary>
    public void SetSyncSettings(bool autoSyncEnabled, bool reviewRequired)
    {
        AutoSyncEnabled = autoSyncEnabled;
        ReviewRequired = reviewRequired;
    }

    /// <summary>
    /// Sets the delta token for incremental cloud sync
    /// </summary>
    public void SetDeltaToken(string deltaToken)
    {
        // Null is not handled specially; the token is overwritten with whatever is passed.
        DeltaToken = deltaToken;
    }

    /// <summary>
    /// Records a successful sync
    /// </summary>
    public void RecordSync()
    {
        // Times are in UTC, matching IsTokenExpired.
        LastSyncedAt = DateTime.UtcNow;
        LastSyncError = null;
    }

    /// <summary>
    /// Records a sync error
    /// </summary>
    public void RecordSyncError(string? error)
    {
        // A null error is a no-op and does not clear any earlier error; long errors are cut to
        // 1000 characters.
        if (error is not null)
            LastSyncError = error.Length > 1000 ? error[..1000] : error;
    }
}

/// <summary>
/// Cloud storage provider types
/// </summary>
public enum CloudProvider
{
    /// <summary>Local folder sync (no cloud)</summary>
    Local,
    /// <summary>Google Drive</summary>
    GoogleDrive,
    /// <summary>Microsoft OneDrive</summary>
    OneDrive
}
