using MediatR;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Application.Investments.Queries.SearchSecurities;

/// <summary>
/// Query to search securities for autocomplete.
/// </summary>
public record SearchSecuritiesQuery : IRequest<IReadOnlyList<SecuritySummaryDto>>
{
    /// <summary>
    /// Substring to match against symbol and name.
    /// </summary>
    public string SearchTerm { get; init; } = string.Empty;
}
