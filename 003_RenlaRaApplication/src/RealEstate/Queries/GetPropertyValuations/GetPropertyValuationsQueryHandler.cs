/*
 * Answers the all-valuations query by wrapping the Guid as an AccountId, loading every valuation
 * for that account and mapping each to a DTO.
 */
using MediatR;
using RenlaRa.Application.RealEstate.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Queries.GetPropertyValuations;

public class GetPropertyValuationsQueryHandler(IPropertyValuationRepository repository)
    : IRequestHandler<GetPropertyValuationsQuery, IReadOnlyList<PropertyValuationDto>>
{
    public async Task<IReadOnlyList<PropertyValuationDto>> Handle(GetPropertyValuationsQuery request, CancellationToken ct)
    {
        var valuations = await repository.GetByAccountAsync(AccountId.From(request.AccountId), ct);
        // ToList materialises the mapped sequence, so the caller gets a concrete list; an account
        // with no valuations yields an empty list.
        return valuations.Select(PropertyValuationDto.FromDomain).ToList();
    }
}
