/*
 * Searches securities by a free-text term and returns summary DTOs, skipping the repository
 * entirely when the term is blank.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Mappings;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.SearchSecurities;

public record SearchSecuritiesQuery : IRequest<IReadOnlyList<SecuritySummaryDto>>
{
    /// <summary>
    /// Optional, but a null, empty or whitespace-only term always yields an empty list.
    /// </summary>
    public string? SearchTerm { get; init; }
}

public class SearchSecuritiesQueryHandler : IRequestHandler<SearchSecuritiesQuery, IReadOnlyList<SecuritySummaryDto>>
{
    private readonly ISecurityRepository _securityRepository;

    public SearchSecuritiesQueryHandler(ISecurityRepository securityRepository)
    {
        _securityRepository = securityRepository;
    }

    public async Task<IReadOnlyList<SecuritySummaryDto>> Handle(SearchSecuritiesQuery request, CancellationToken cancellationToken)
    {
        // The guard avoids a repository call that could match everything, and it returns a shared
        // empty array instead.
        if (string.IsNullOrWhiteSpace(request.SearchTerm))
        {
            return Array.Empty<SecuritySummaryDto>();
        }

        // Non-blank terms are passed untrimmed, so " abc " reaches the repository as-is.
        var securities = await _securityRepository.SearchAsync(request.SearchTerm, cancellationToken);
        return securities.Select(s => s.ToSummaryDto()).ToList();
    }
}
