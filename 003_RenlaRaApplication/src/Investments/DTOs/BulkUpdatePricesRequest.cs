/*
 * Carries a batch of price updates that share one optional price date.
 */
namespace RenlaRa.Application.Investments.DTOs;

public record BulkUpdatePricesRequest
{
    public List<UpdatePriceRequest> Prices { get; init; } = new();
    public DateTime? PriceDate { get; init; }
}
