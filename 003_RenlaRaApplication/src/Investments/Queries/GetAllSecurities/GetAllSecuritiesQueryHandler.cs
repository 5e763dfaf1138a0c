/*
 * Lists securities as DTOs, each flagged with whether any holding references it. Handle loads
 * either every security or only the active ones, then fetches the IDs of securities that have
 * holdings and passes each membership result into the DTO mapping.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Mappings;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetAllSecurities;

public class GetAllSecuritiesQueryHandler : IRequestHandler<GetAllSecuritiesQuery, IReadOnlyList<SecurityDto>>
{
    private readonly ISecurityRepository _securityRepository;
    private readonly IHoldingRepository _holdingRepository;

    public GetAllSecuritiesQueryHandler(ISecurityRepository securityRepository, IHoldingRepository holdingRepository)
    {
        _securityRepository = securityRepository;
        _holdingRepository = holdingRepository;
    }

    public async Task<IReadOnlyList<SecurityDto>> Handle(GetAllSecuritiesQuery request, CancellationToken cancellationToken)
    {
        IEnumerable<Security> securities;

        if (request.IncludeInactive)
        {
            securities = await _securityRepository.GetAllAsync(cancellationToken);
        }
        else
        {
            securities = await _securityRepository.GetAllActiveAsync(cancellationToken);
        }

        var inUseSecurityIds = await _holdingRepository.GetSecurityIdsWithHoldingsAsync(cancellationToken);
        // A hash set makes each per-security lookup constant time instead of scanning the ID list
        // once for every security.
        var inUseSet = inUseSecurityIds.ToHashSet();

        return securities.Select(s => s.ToDto(inUseSet.Contains(s.Id))).ToList();
    }
}
