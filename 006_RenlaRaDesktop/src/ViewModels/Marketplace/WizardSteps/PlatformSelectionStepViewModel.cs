/*
 * Backs the marketplace wizard step that chooses one sales platform and collects store details.
 * Six boolean flags act as a radio group. The constructor restores them and the text fields from
 * the shared MarketplaceWizardState. Each flag's change hook clears the other five when it turns
 * true, and SelectedPlatform maps the set flag back to a MarketplacePlatform. SaveStateAsync
 * writes everything back into the same state object.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.ViewModels.Setup;
using RenlaRa.Domain.Marketplace;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.ViewModels.Marketplace.WizardSteps;

public partial class PlatformSelectionStepViewModel : ViewModelBase, IWizardStep
{
    private readonly MarketplaceWizardState _state;

    /// <summary>
    /// Starts true, so a fresh step shows Amazon as selected. The constructor's restore either
    /// keeps it or clears it when another flag's change hook runs.
    /// </summary>
    [ObservableProperty]
    private bool _isAmazon = true;

    [ObservableProperty]
    private bool _isShopify;

    [ObservableProperty]
    private bool _isEtsy;

    [ObservableProperty]
    private bool _isEBay;

    [ObservableProperty]
    private bool _isWalmart;

    [ObservableProperty]
    private bool _isTikTokShop;

    [ObservableProperty]
    private string _storeName = string.Empty;

    [ObservableProperty]
    private string? _sellerId;

    [ObservableProperty]
    private string? _storeUrl;

    [ObservableProperty]
    private string _currencyCode = "USD";

    /// <summary>
    /// Re-entry guard that is set only while ClearAllPlatformsExcept is forcing flags to false.
    /// </summary>
    private bool _clearing = false;

    public PlatformSelectionStepViewModel(MarketplaceWizardState state)
    {
        _state = state;

        // Restore previous selections
        switch (state.Platform)
        {
            // Setting a flag true fires its change hook. For example, a saved Shopify sets
            // IsShopify, whose hook then sets IsAmazon back to false. Unknown values fall back to
            // Amazon.
            case MarketplacePlatform.Amazon: IsAmazon = true; break;
            case MarketplacePlatform.Shopify: IsShopify = true; break;
            case MarketplacePlatform.Etsy: IsEtsy = true; break;
            case MarketplacePlatform.EBay: IsEBay = true; break;
            case MarketplacePlatform.Walmart: IsWalmart = true; break;
            case MarketplacePlatform.TikTokShop: IsTikTokShop = true; break;
            default: IsAmazon = true; break;
        }

        StoreName = state.StoreName;
        SellerId = state.SellerId;
        StoreUrl = state.StoreUrl;
        CurrencyCode = state.CurrencyCode;
    }

    /// <summary>
    /// Each hook acts only when its flag becomes true. Turning a flag off leaves the others
    /// untouched, so all six can end up false.
    /// </summary>
    partial void OnIsAmazonChanged(bool value)
    {
        if (value) ClearAllPlatformsExcept(nameof(IsAmazon));
    }

    partial void OnIsShopifyChanged(bool value)
    {
        if (value) ClearAllPlatformsExcept(nameof(IsShopify));
    }

    partial void OnIsEtsyChanged(bool value)
    {
        if (value) ClearAllPlatformsExcept(nameof(IsEtsy));
    }

    partial void OnIsEBayChanged(bool value)
    {
        if (value) ClearAllPlatformsExcept(nameof(IsEBay));
    }

    partial void OnIsWalmartChanged(bool value)
    {
        if (value) ClearAllPlatformsExcept(nameof(IsWalmart));
    }

    partial void OnIsTikTokShopChanged(bool value)
    {
        if (value) ClearAllPlatformsExcept(nameof(IsTikTokShop));
    }
    
    private void ClearAllPlatformsExcept(string except)
    {
        if (_clearing) return;
        _clearing = true;
        
        // Forces every flag except the named one to false, so only the named flag stays true.
        if (except != nameof(IsAmazon)) IsAmazon = false;
        if (except != nameof(IsShopify)) IsShopify = false;
        if (except != nameof(IsEtsy)) IsEtsy = false;
        if (except != nameof(IsEBay)) IsEBay = false;
        if (except != nameof(IsWalmart)) IsWalmart = false;
        if (except != nameof(IsTikTokShop)) IsTikTokShop = false;
        
        _clearing = false;
    }

    public MarketplacePlatform SelectedPlatform
    {
        get
        {
            // Checks the flags in a fixed order and returns the first true one. With none set, it
            // falls back to Amazon, the same default the constructor uses.
            if (IsAmazon) return MarketplacePlatform.Amazon;
            if (IsShopify) return MarketplacePlatform.Shopify;
            if (IsEtsy) return MarketplacePlatform.Etsy;
            if (IsEBay) return MarketplacePlatform.EBay;
            if (IsWalmart) return MarketplacePlatform.Walmart;
            if (IsTikTokShop) return MarketplacePlatform.TikTokShop;
            return MarketplacePlatform.Amazon;
        }
    }

    /// <summary>
    /// Copies the values into the shared state synchronously and returns an already completed task.
    /// </summary>
    public Task SaveStateAsync()
    {
        _state.Platform = SelectedPlatform;
        _state.StoreName = StoreName;
        _state.SellerId = SellerId;
        _state.StoreUrl = StoreUrl;
        _state.CurrencyCode = CurrencyCode;
        return Task.CompletedTask;
    }
}
