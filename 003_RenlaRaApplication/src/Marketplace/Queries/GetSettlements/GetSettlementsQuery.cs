/*
 * Returns a marketplace account's settlements as DTOs, with their lines loaded. It is limited to a
 * date range only when both StartDate and EndDate are supplied. The account is looked up
 * separately, only to pass its name into SettlementMapper.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Mappers;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetSettlements;

/// <summary>
/// Query to get settlements for a marketplace account as a flat list.
/// </summary>
public record GetSettlementsQuery(
    Guid MarketplaceAccountId,
    DateOnly? StartDate = null,
    DateOnly? EndDate = null) : IQuery<IReadOnlyList<SettlementDto>>;

/// <summary>
/// Handler for GetSettlementsQuery - returns a flat list of settlements.
/// </summary>
public class GetSettlementsQueryHandler : IRequestHandler<GetSettlementsQuery, IReadOnlyList<SettlementDto>>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;

    public GetSettlementsQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
    }

    public async Task<IReadOnlyList<SettlementDto>> Handle(GetSettlementsQuery request, CancellationToken cancellationToken)
    {
        var accountId = MarketplaceAccountId.From(request.MarketplaceAccountId);

        IEnumerable<Settlement> settlements;
        // A range is applied only when both bounds are given. If just one bound is set, it is
        // ignored and every settlement for the account is returned.
        if (request.StartDate.HasValue && request.EndDate.HasValue)
        {
            settlements = await _settlementRepository.GetByDateRangeAsync(
                accountId, request.StartDate.Value, request.EndDate.Value, includeLines: true, cancellationToken);
        }
        else
        {
            settlements = await _settlementRepository.GetByMarketplaceAccountAsync(accountId, includeLines: true, cancellationToken);
        }

        // An unknown account id makes the lookup return null. The settlements are still mapped,
        // but with a null account name.
        var account = await _marketplaceAccountRepository.GetByIdAsync(accountId, cancellationToken);

        return settlements.Select(s => SettlementMapper.ToDto(s, account?.Name)).ToList();
    }
}
