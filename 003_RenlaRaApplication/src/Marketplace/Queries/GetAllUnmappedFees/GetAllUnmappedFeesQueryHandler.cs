/*
 * Answers GetAllUnmappedFeesQuery in one repository call that loads the settlements having
 * unmapped lines. It then flattens every line marked MappingConfidence.Unmapped across those
 * settlements into UnmappedFeeDto rows, each carrying both the line id and its parent settlement
 * id.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetAllUnmappedFees;

public class GetAllUnmappedFeesQueryHandler : IRequestHandler<GetAllUnmappedFeesQuery, IReadOnlyList<UnmappedFeeDto>>
{
    private readonly ISettlementRepository _settlementRepository;

    public GetAllUnmappedFeesQueryHandler(ISettlementRepository settlementRepository)
    {
        _settlementRepository = settlementRepository;
    }

    public async Task<IReadOnlyList<UnmappedFeeDto>> Handle(GetAllUnmappedFeesQuery request, CancellationToken cancellationToken)
    {
        var settlements = await _settlementRepository.GetWithUnmappedLinesAsync(cancellationToken);

        // Lines are filtered again here, so only Unmapped lines appear even when a settlement also
        // holds mapped ones. Settlement and line order are kept, and no settlements gives an empty
        // list.
        return settlements
            .SelectMany(s => s.Lines
                .Where(l => l.MappingConfidence == MappingConfidence.Unmapped)
                .Select(l => new UnmappedFeeDto
                {
                    SettlementLineId = l.Id.Value,
                    SettlementId = s.Id.Value,
                    AmountDescription = l.AmountDescription,
                    NormalizedDescription = l.NormalizedDescription,
                    Amount = l.Amount.Amount,
                    TransactionType = l.TransactionType,
                    OrderId = l.OrderId,
                    PostingDate = l.PostingDate
                }))
            .ToList();
    }
}
