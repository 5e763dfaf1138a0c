/*
 * Serves purpose autofill by passing the prefix and result limit straight to the repository's
 * distinct-purpose lookup. The handler does no filtering, trimming or validation of its own.
 */
using MediatR;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Queries.GetPurposeSuggestions;

/// <summary>
/// Handles retrieving purpose/trip name suggestions for autofill.
/// </summary>
public class GetPurposeSuggestionsQueryHandler
    : IRequestHandler<GetPurposeSuggestionsQuery, IReadOnlyList<string>>
{
    private readonly IMileageEntryRepository _mileageEntryRepository;

    public GetPurposeSuggestionsQueryHandler(
        IMileageEntryRepository mileageEntryRepository)
    {
        _mileageEntryRepository = mileageEntryRepository;
    }

    public async Task<IReadOnlyList<string>> Handle(
        GetPurposeSuggestionsQuery request,
        CancellationToken cancellationToken)
    {
        // A null prefix and the query's default limit of 20 are forwarded unchanged.
        return await _mileageEntryRepository.GetDistinctPurposesAsync(
            request.Prefix,
            request.MaxResults,
            cancellationToken);
    }
}
