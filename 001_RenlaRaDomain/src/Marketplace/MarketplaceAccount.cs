using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Marketplace;

/// <summary>
/// Represents a connected marketplace seller account (e.g. an Amazon US seller,
/// WooCommerce store, Shopify shop, or Etsy shop).
/// Holds OAuth credentials and links to a clearing account in the chart of accounts.
/// </summary>
public class MarketplaceAccount : AggregateRoot<MarketplaceAccountId>
{
    /// <summary>Human-readable label (e.g. "Amazon US Seller").</summary>
    public string Name { get; private set; } = null!;

    /// <summary>Marketplace platform (e.g. Amazon, WooCommerce, Shopify, Etsy).</summary>
    public MarketplacePlatform Platform { get; private set; }

    /// <summary>
    /// External seller or store ID in the marketplace.
    /// For WooCommerce, this is the site URL.
    /// For Shopify, this is the shop domain.
    /// </summary>
    public string? SellerId { get; private set; }

    /// <summary>Store URL for WooCommerce and Shopify connections.</summary>
    public string? StoreUrl { get; private set; }

    /// <summary>
    /// Linked clearing account in the chart of accounts.
    /// Settlement net payout will be posted to this account for later matching.
    /// </summary>
    public AccountId ClearingAccountId { get; private set; } = null!;

    /// <summary>
    /// Linked sales account in the chart of accounts where gross sales revenue
    /// is credited during settlement posting. Nullable until configured by the user.
    /// </summary>
    public AccountId? DefaultSalesAccountId { get; private set; }

    /// <summary>
    /// Linked tax clearing account where sales tax collected by the platform is
    /// held before remittance to the tax authority. Nullable until configured.
    /// </summary>
    public AccountId? TaxClearingAccountId { get; private set; }

    /// <summary>Default settlement currency (typically matches marketplace's primary currency).</summary>
    public Currency DefaultCurrency { get; private set; } = null!;

    /// <summary>
    /// Whether this account should automatically handle platform marketplace facilitator tax.
    /// </summary>
    public bool IsMarketplaceFacilitator { get; private set; }

    /// <summary>
    /// Whether accrual splitting is enabled for settlements from this account.
    /// </summary>
    public bool EnableAccrualSplitting { get; private set; }

    /// <summary>Account lifecycle status.</summary>
    public MarketplaceAccountStatus Status { get; private set; }

    /// <summary>
    /// Encrypted API key or client secret used to authenticate with the marketplace.
    /// </summary>
    public string? ApiKeyEncrypted { get; private set; }

    /// <summary>
    /// Encrypted OAuth refresh token used to obtain new access tokens.
    /// </summary>
    public string? RefreshTokenEncrypted { get; private set; }

    /// <summary>Timestamp of the last successful settlement import.</summary>
    public DateTime? LastSyncAt { get; private set; }

    /// <summary>Current state of the automatic or manual sync integration.</summary>
    public SyncStatus SyncStatus { get; private set; }

    // ---- Navigation --------------------------------------------------
    private readonly List<Settlement> _settlements = [];
    /// <summary>
    /// Exposed read-only so settlements cannot be added or removed from outside the aggregate.
    /// </summary>
    public IReadOnlyList<Settlement> Settlements => _settlements.AsReadOnly();

    // ---- Constructors -------------------------------------------------

    private MarketplaceAccount() { } // EF Core

    /// <summary>
    /// Only the factories use this constructor, which assigns a fresh identity.
    /// </summary>
    private MarketplaceAccount(MarketplaceAccountId id) : base(id) { }

    // ---- Static Factory -----------------------------------------------

    /// <summary>
    /// Creates a new marketplace account ready for integration setup.
    /// </summary>
    public static MarketplaceAccount Create(
        string name,
        MarketplacePlatform platform,
        AccountId clearingAccountId,
        Currency defaultCurrency,
        bool isMarketplaceFacilitator = true,
        string? sellerId = null,
        string? storeUrl = null)
    {
        Guard.NotNullOrWhiteSpace(name, nameof(name));
        Guard.NotNull(clearingAccountId, nameof(clearingAccountId));
        Guard.NotNull(defaultCurrency, nameof(defaultCurrency));

        // New accounts start Active but NotConnected; they only become Connected once credentials
        // are stored or a sync is recorded.
        return new MarketplaceAccount(MarketplaceAccountId.New())
        {
            Name = name,
            Platform = platform,
            ClearingAccountId = clearingAccountId,
            DefaultCurrency = defaultCurrency,
            IsMarketplaceFacilitator = isMarketplaceFacilitator,
            SellerId = sellerId,
            StoreUrl = storeUrl,
            Status = MarketplaceAccountStatus.Active,
            SyncStatus = SyncStatus.NotConnected,
            EnableAccrualSplitting = true
        };
    }

    /// <summary>Links a sales account for revenue credit postings.</summary>
    public void SetDefaultSalesAccount(AccountId salesAccountId)
    {
        Guard.NotNull(salesAccountId, nameof(salesAccountId));
        DefaultSalesAccountId = salesAccountId;
        IncrementVersion();
    }

    /// <summary>Links a tax clearing account for marketplace-facilitator-collected tax postings.</summary>
    public void SetTaxClearingAccount(AccountId taxClearingAccountId)
    {
        Guard.NotNull(taxClearingAccountId, nameof(taxClearingAccountId));
        TaxClearingAccountId = taxClearingAccountId;
        IncrementVersion();
    }

    // ---- Behaviour ---------------------------------------------------

    /// <summary>Stores encrypted OAuth tokens after a successful auth flow.</summary>
    public void UpdateApiCredentials(string encryptedKey, string? encryptedRefreshToken)
    {
        // The refresh token may be null, but the key may not; blank keys are rejected before any
        // state changes.
        Guard.NotNullOrWhiteSpace(encryptedKey, nameof(encryptedKey));
        ApiKeyEncrypted = encryptedKey;
        RefreshTokenEncrypted = encryptedRefreshToken;
        // Storing credentials marks the integration Connected straight away, even before any sync
        // has succeeded, and clears a previous Error state.
        SyncStatus = SyncStatus.Connected;
        IncrementVersion();
    }

    /// <summary>Clears the stored credentials and marks the integration as not connected.</summary>
    public void ClearApiCredentials()
    {
        ApiKeyEncrypted = null;
        RefreshTokenEncrypted = null;
        // Status (Active/Inactive) is left unchanged; connection state and lifecycle state are
        // tracked separately.
        SyncStatus = SyncStatus.NotConnected;
        IncrementVersion();
    }

    /// <summary>Marks the sync as broken (e.g. token expired or revoked by the marketplace).</summary>
    public void MarkSyncError()
    {
        // LastSyncAt is kept so the last good import time survives the error.
        SyncStatus = SyncStatus.Error;
        IncrementVersion();
    }

    /// <summary>Records a successful settlement import, updating last-sync timestamp.</summary>
    public void RecordSync(DateTime syncTime)
    {
        LastSyncAt = syncTime;
        // A recorded sync also moves the integration out of Error back to Connected.
        SyncStatus = SyncStatus.Connected;
        IncrementVersion();
    }

    /// <summary>Deactivates this account (seller left marketplace, credentials revoked, etc.).</summary>
    public void Deactivate()
    {
        // Deactivation leaves credentials and sync status untouched; call ClearApiCredentials
        // separately to drop tokens.
        Status = MarketplaceAccountStatus.Inactive;
        IncrementVersion();
    }

    /// <summary>Re-activates a previously deactivated account after reconnecting.</summary>
    public void Reactivate()
    {
        Status = MarketplaceAccountStatus.Active;
        IncrementVersion();
    }

    /// <summary>Toggles the accrual splitting feature for this account.</summary>
    public void ToggleAccrualSplitting(bool enabled)
    {
        EnableAccrualSplitting = enabled;
        IncrementVersion();
    }
}
