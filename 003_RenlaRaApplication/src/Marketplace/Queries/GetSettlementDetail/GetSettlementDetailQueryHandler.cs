/*
 * Loads one settlement with its lines, looks up the owning marketplace account, and maps both into
 * a detail DTO. It returns null when the settlement id matches nothing. If the account is missing,
 * the name becomes null and the facilitator flag false.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Mappers;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetSettlementDetail;

public class GetSettlementDetailQueryHandler : IRequestHandler<GetSettlementDetailQuery, SettlementDetailDto?>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IMarketplaceAccountRepository _marketplaceAccountRepository;

    public GetSettlementDetailQueryHandler(
        ISettlementRepository settlementRepository,
        IMarketplaceAccountRepository marketplaceAccountRepository)
    {
        _settlementRepository = settlementRepository;
        _marketplaceAccountRepository = marketplaceAccountRepository;
    }

    public async Task<SettlementDetailDto?> Handle(
        GetSettlementDetailQuery request,
        CancellationToken cancellationToken)
    {
        var id = SettlementId.From(request.SettlementId);
        var settlement = await _settlementRepository.GetWithLinesAsync(id, cancellationToken);

        if (settlement is null)
            return null;

        // This lookup can only run after the settlement is found, because the account id comes
        // from the settlement.
        var account = await _marketplaceAccountRepository.GetByIdAsync(
            settlement.MarketplaceAccountId, cancellationToken);

        var settlementDto = SettlementMapper.ToDto(settlement, account?.Name);
        // The marketplace facilitator flag is worked out once and passed into every line mapping.
        var isMft = account?.IsMarketplaceFacilitator ?? false;
        var lineDtos = settlement.Lines
            .Select(l => SettlementMapper.ToLineDto(l, isMft))
            .ToList();

        return new SettlementDetailDto
        {
            Settlement = settlementDto,
            Lines = lineDtos,
        };
    }
}
