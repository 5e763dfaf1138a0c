namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// The members the SKU profitability query fills, and the empty constructor its object
/// initializer needs.
/// </summary>
public partial record SkuProfitabilityDto
{
    public SkuProfitabilityDto()
        : this(string.Empty, null, 0, 0m, 0m, null, 0m, 0m)
    {
    }

    public string? ProductName { get; init; }
    public decimal? CostPerUnit { get; init; }
    public bool HasCogs { get; init; }
}
