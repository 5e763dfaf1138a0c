/*
 * Answers the request for Amazon orders still needing matching by passing it straight to the
 * matching service, which does all of the selection and mapping, while the handler adds no
 * filtering or state of its own.
 */
using MediatR;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;

namespace RenlaRa.Application.Amazon.Queries;

public record GetOrdersNeedingMatchingQuery : IRequest<IReadOnlyList<AmazonOrderSummaryDto>>;

public class GetOrdersNeedingMatchingQueryHandler : IRequestHandler<GetOrdersNeedingMatchingQuery, IReadOnlyList<AmazonOrderSummaryDto>>
{
    private readonly IAmazonOrderMatchingService _matchingService;

    public GetOrdersNeedingMatchingQueryHandler(IAmazonOrderMatchingService matchingService)
    {
        _matchingService = matchingService;
    }

    public async Task<IReadOnlyList<AmazonOrderSummaryDto>> Handle(GetOrdersNeedingMatchingQuery request, CancellationToken ct)
    {
        return await _matchingService.GetOrdersNeedingMatchingAsync(ct);
    }
}
