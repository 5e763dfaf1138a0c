using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// The members the return-impact query fills and the profitability grid reads, and the empty
/// constructor its object initializer needs.
/// </summary>
public partial record ReturnImpactDto
{
    public ReturnImpactDto()
        : this(string.Empty, 0, 0, 0m, 0m, 0m, 0m, 0m, 0m)
    {
    }

    public MarketplacePlatform Platform { get; init; }
    public int TotalReturns { get; init; }
    public decimal RefundedAmount { get; init; }
    public decimal NonRefundedFeesLost { get; init; }
    public bool HasSufficientData { get; init; }
}
