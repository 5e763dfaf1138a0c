/*
 * Gets match candidates for one Amazon order by handing its id to the matching service and
 * returning that service's result unchanged.
 */
using MediatR;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;

namespace RenlaRa.Application.Amazon.Queries;

/// <summary>
/// Query to get match candidates for an Amazon order.
/// </summary>
public record GetAmazonOrderMatchCandidatesQuery : IRequest<AmazonOrderMatchResult>
{
    /// <summary>
    /// This is a Guid, unlike the string OrderId on the order summaries.
    /// </summary>
    public Guid OrderId { get; init; }
}

/// <summary>
/// Handler for GetAmazonOrderMatchCandidatesQuery.
/// </summary>
public class GetAmazonOrderMatchCandidatesQueryHandler : IRequestHandler<GetAmazonOrderMatchCandidatesQuery, AmazonOrderMatchResult>
{
    private readonly IAmazonOrderMatchingService _matchingService;

    public GetAmazonOrderMatchCandidatesQueryHandler(IAmazonOrderMatchingService matchingService)
    {
        _matchingService = matchingService;
    }

    public async Task<AmazonOrderMatchResult> Handle(GetAmazonOrderMatchCandidatesQuery request, CancellationToken ct)
    {
        // The handler does no lookup or check of its own, so an unknown id is left to
        // FindMatchesAsync.
        return await _matchingService.FindMatchesAsync(request.OrderId, ct);
    }
}
