/*
 * Wraps one marketplace account record as a row in a connection list. The account's identity and
 * platform are fixed at construction, while its status, last sync time and credential entry state
 * can change and notify bound UI. Switches on the platform decide whether a row offers API
 * credential entry and which label, placeholder and help text guide the user. The three status
 * flags are computed from SyncStatus and are re-announced whenever it changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public partial class ConnectionItemViewModel : ObservableObject
{
    public Guid AccountId { get; }
    public string AccountName { get; }
    public MarketplacePlatform Platform { get; }

    /// <summary>
    /// At most one of these flags is true; a status other than these three leaves all of them
    /// false.
    /// </summary>
    public bool IsConnected => SyncStatus == SyncStatus.Connected;
    public bool IsDisconnected => SyncStatus == SyncStatus.NotConnected;
    public bool HasError => SyncStatus == SyncStatus.Error;

    /// <summary>
    /// Only Amazon, Walmart and TikTokShop return false; every other platform, including any not
    /// listed, falls to true.
    /// </summary>
    public bool SupportsApiConnection => Platform switch
    {
        MarketplacePlatform.Amazon => false,
        MarketplacePlatform.Walmart => false,
        MarketplacePlatform.TikTokShop => false,
        _ => true
    };

    public string CredentialLabel => Platform switch
    {
        MarketplacePlatform.Shopify => "Custom App access token",
        MarketplacePlatform.Etsy => "API key (OAuth authorization coming soon)",
        MarketplacePlatform.EBay => "Application token (OAuth authorization coming soon)",
        MarketplacePlatform.Amazon => "API not available - use CSV import",
        MarketplacePlatform.Walmart => "API not available - use CSV import",
        MarketplacePlatform.TikTokShop => "API not available - use CSV import",
        _ => "API credentials"
    };

    /// <summary>
    /// Platforms without their own arm, such as Amazon, get the generic "Enter credentials" text.
    /// </summary>
    public string CredentialPlaceholder => Platform switch
    {
        MarketplacePlatform.Shopify => "shpat_xxxxxxxxxxxxxxxxxxxxx",
        MarketplacePlatform.Etsy => "Enter your Etsy API key",
        MarketplacePlatform.EBay => "Enter your eBay application token",
        _ => "Enter credentials"
    };

    public string CredentialHelpText => Platform switch
    {
        MarketplacePlatform.Shopify => "Go to Shopify Admin > Settings > Apps and sales channels > Develop apps",
        MarketplacePlatform.Etsy => "Go to etsy.com/developers > Create App to get your API key",
        MarketplacePlatform.EBay => "Go to developer.ebay.com > Application Keys",
        MarketplacePlatform.Amazon => "Amazon SP-API requires a $1,400/yr fee. Use settlement CSV export instead.",
        MarketplacePlatform.Walmart => "Walmart Marketplace API is under development. Use settlement CSV export from Seller Center.",
        MarketplacePlatform.TikTokShop => "TikTok Shop API is under development. Use settlement CSV export from Seller Center.",
        _ => string.Empty
    };

    /// <summary>
    /// The generated SyncStatus property raises a change notification and then calls
    /// OnSyncStatusChanged below.
    /// </summary>
    [ObservableProperty]
    private SyncStatus _syncStatus;

    [ObservableProperty]
    private DateTime? _lastSyncAt;

    [ObservableProperty]
    private bool _showCredentialInput;

    /// <summary>
    /// Starts empty rather than null, so the blank-input check in the connect command and text
    /// bindings always see a string.
    /// </summary>
    [ObservableProperty]
    private string _credentialInput = string.Empty;

    [ObservableProperty]
    private string? _refreshTokenInput;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private bool _isProcessing;

    /// <summary>
    /// Copies only identity, status and last sync time from the record; all credential and message
    /// fields start at their defaults.
    /// </summary>
    public ConnectionItemViewModel(MarketplaceAccountDto account)
    {
        AccountId = account.Id;
        AccountName = account.Name;
        Platform = account.Platform;
        SyncStatus = account.SyncStatus;
        LastSyncAt = account.LastSyncAt;
    }

    /// <summary>
    /// The three flags are computed and raise no notifications of their own, so without this hook
    /// bound UI would keep showing the previous status.
    /// </summary>
    partial void OnSyncStatusChanged(SyncStatus value)
    {
        OnPropertyChanged(nameof(IsConnected));
        OnPropertyChanged(nameof(IsDisconnected));
        OnPropertyChanged(nameof(HasError));
    }
}
