/*
 * Turns the query's settlement id into a list of that settlement's unmapped lines. It wraps the
 * raw Guid as a SettlementId, loads the settlement together with its lines, keeps only lines whose
 * mapping confidence is Unmapped, and copies each one into an UnmappedFeeDto.
 */
using MediatR;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetUnmappedFees;

/// <summary>Handles <see cref="GetUnmappedFeesQuery"/> by loading unmapped settlement lines.</summary>
public class GetUnmappedFeesQueryHandler : IRequestHandler<GetUnmappedFeesQuery, IReadOnlyList<UnmappedFeeDto>>
{
    private readonly ISettlementRepository _settlementRepository;

    public GetUnmappedFeesQueryHandler(ISettlementRepository settlementRepository)
    {
        _settlementRepository = settlementRepository;
    }

    public async Task<IReadOnlyList<UnmappedFeeDto>> Handle(GetUnmappedFeesQuery request, CancellationToken cancellationToken)
    {
        var settlementId = SettlementId.From(request.SettlementId);
        var settlement = await _settlementRepository.GetWithLinesAsync(settlementId, cancellationToken);

        // An unknown id yields an empty list rather than an error, so a caller cannot tell a
        // missing settlement from one that has no unmapped lines.
        if (settlement is null)
            return Array.Empty<UnmappedFeeDto>();

        return settlement.Lines
            .Where(l => l.MappingConfidence == MappingConfidence.Unmapped)
            .Select(l => new UnmappedFeeDto
            {
                SettlementLineId = l.Id.Value,
                SettlementId = settlement.Id.Value,
                AmountDescription = l.AmountDescription,
                NormalizedDescription = l.NormalizedDescription,
                Amount = l.Amount.Amount,
                TransactionType = l.TransactionType,
                OrderId = l.OrderId,
                PostingDate = l.PostingDate
            })
            .ToList();
    }
}
