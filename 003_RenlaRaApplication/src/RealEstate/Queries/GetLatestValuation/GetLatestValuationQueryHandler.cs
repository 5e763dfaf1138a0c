/*
 * Answers the latest-valuation query by wrapping the raw account Guid in the domain AccountId and
 * asking the repository for that account's latest valuation, then mapping the result to a DTO.
 */
using MediatR;
using RenlaRa.Application.RealEstate.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.Queries.GetLatestValuation;

public class GetLatestValuationQueryHandler(IPropertyValuationRepository repository)
    : IRequestHandler<GetLatestValuationQuery, PropertyValuationDto?>
{
    public async Task<PropertyValuationDto?> Handle(GetLatestValuationQuery request, CancellationToken ct)
    {
        var valuation = await repository.GetLatestByAccountAsync(AccountId.From(request.AccountId), ct);
        // A missing valuation becomes a null result rather than an exception, so callers must
        // check for null.
        return valuation is null ? null : PropertyValuationDto.FromDomain(valuation);
    }
}
