/*
 * Plain data record for one account filter entry, with optional Id and platform.
 */
namespace RenlaRa.Desktop.ViewModels.Reports;

public class MarketplaceAccountFilterItem
{
    public Guid? Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? Platform { get; init; }
    public bool IsAll { get; init; }
}
