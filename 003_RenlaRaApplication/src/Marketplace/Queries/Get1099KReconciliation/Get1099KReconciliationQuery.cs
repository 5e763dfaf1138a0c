/*
 * MediatR request for a 1099K reconciliation result, carrying a tax year, an optional platform and
 * a date mode.
 */
using MediatR;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.Get1099KReconciliation;

public record Get1099KReconciliationQuery : IRequest<Get1099KReconciliationResult>
{
    public int TaxYear { get; init; }
    public MarketplacePlatform? Platform { get; init; }
    public MarketplaceDateMode DateMode { get; init; }
}
