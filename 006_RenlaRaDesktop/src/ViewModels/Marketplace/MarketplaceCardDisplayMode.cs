namespace RenlaRa.Desktop.ViewModels.Marketplace;

/// <summary>
/// How the marketplace dashboard shows its account cards; large cards are the default.
/// </summary>
public enum MarketplaceCardDisplayMode
{
    LargeCards,
    CompactCards,
    DropdownList
}
