/*
 * Answers the unmapped-fee count query by passing the cancellation token to the settlement
 * repository and returning its count unchanged. The request carries no parameters.
 */
using MediatR;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetUnmappedFeeCount;

/// <summary>Handles <see cref="GetUnmappedFeeCountQuery"/> by counting unmapped settlement lines.</summary>
public class GetUnmappedFeeCountQueryHandler : IRequestHandler<GetUnmappedFeeCountQuery, int>
{
    private readonly ISettlementRepository _settlementRepository;

    public GetUnmappedFeeCountQueryHandler(ISettlementRepository settlementRepository)
    {
        _settlementRepository = settlementRepository;
    }

    public async Task<int> Handle(GetUnmappedFeeCountQuery request, CancellationToken cancellationToken)
    {
        // Nothing is filtered here. Which lines count as unmapped is decided entirely by the
        // repository call.
        return await _settlementRepository.GetUnmappedLineCountAsync(cancellationToken);
    }
}
