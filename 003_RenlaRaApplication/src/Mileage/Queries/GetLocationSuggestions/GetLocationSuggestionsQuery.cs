/*
 * Request for distinct location strings, optionally filtered by Prefix; MaxResults is 20 unless
 * set.
 */
using MediatR;

namespace RenlaRa.Application.Mileage.Queries.GetLocationSuggestions;

public record GetLocationSuggestionsQuery : IRequest<IReadOnlyList<string>>
{
    public string? Prefix { get; init; }
    public int MaxResults { get; init; } = 20;
}
