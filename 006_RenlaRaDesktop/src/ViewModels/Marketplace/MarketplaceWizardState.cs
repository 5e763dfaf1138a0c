/*
 * Holds the values that marketplace connection wizard steps set and read: the platform and store
 * identity, currency and account choices, and test-drive results. Defaults are USD, dedicated
 * accounts on and marketplace facilitator on; the nullable test values stay null until they are
 * set.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

/// <summary>
/// Shared state container for marketplace connection wizard
/// </summary>
public class MarketplaceWizardState
{
    public MarketplacePlatform Platform { get; set; }
    public string StoreName { get; set; } = string.Empty;
    public string? SellerId { get; set; }
    public string? StoreUrl { get; set; }
    public string CurrencyCode { get; set; } = "USD";
    public Guid? DefaultSalesAccountId { get; set; }
    public bool CreateDedicatedAccounts { get; set; } = true;
    public bool IsMarketplaceFacilitator { get; set; } = true;
    public string? TestFilePath { get; set; }
    public bool TestDriveCompleted { get; set; }
    public int? TestTransactionCount { get; set; }
    public decimal? TestGrossSales { get; set; }
    public decimal? TestTotalFees { get; set; }
    public decimal? TestNetPayout { get; set; }
}
