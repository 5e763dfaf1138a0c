using MediatR;

namespace RenlaRa.Application.Mileage.Queries.GetPurposeSuggestions;

/// <summary>
/// Query to get purpose/trip name suggestions based on a prefix.
/// Returns distinct purposes from past entries that match the typed prefix.
/// </summary>
public record GetPurposeSuggestionsQuery : IRequest<IReadOnlyList<string>>
{
    /// <summary>
    /// The text typed by the user that will be matched as a prefix against past purposes.
    /// </summary>
    public string? Prefix { get; init; }

    /// <summary>
    /// Maximum number of suggestions to return. Defaults to 20.
    /// </summary>
    public int MaxResults { get; init; } = 20;
}
