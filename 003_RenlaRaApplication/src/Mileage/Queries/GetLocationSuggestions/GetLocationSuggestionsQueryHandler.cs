/*
 * Answers the location suggestion request by passing its Prefix, MaxResults and cancellation token
 * unchanged to the mileage entry repository and returning that list as is. Any filtering, ordering
 * or handling of a null prefix happens inside the repository.
 */
using MediatR;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Queries.GetLocationSuggestions;

public class GetLocationSuggestionsQueryHandler : IRequestHandler<GetLocationSuggestionsQuery, IReadOnlyList<string>>
{
    private readonly IMileageEntryRepository _mileageEntryRepository;

    public GetLocationSuggestionsQueryHandler(IMileageEntryRepository mileageEntryRepository)
    {
        _mileageEntryRepository = mileageEntryRepository;
    }

    public async Task<IReadOnlyList<string>> Handle(GetLocationSuggestionsQuery request, CancellationToken cancellationToken)
    {
        return await _mileageEntryRepository.GetDistinctLocationsAsync(request.Prefix, request.MaxResults, cancellationToken);
    }
}
