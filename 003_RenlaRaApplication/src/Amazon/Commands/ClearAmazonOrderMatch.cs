/*
 * Clears an Amazon order's match through a MediatR command whose handler passes the order id
 * straight to the matching service and returns no data.
 */
namespace RenlaRa.Application.Amazon.Commands;

using MediatR;
using RenlaRa.Application.Amazon.Interfaces;

public record ClearAmazonOrderMatchCommand : IRequest<Unit>
{
    public Guid OrderId { get; init; }
}

public class ClearAmazonOrderMatchCommandHandler : IRequestHandler<ClearAmazonOrderMatchCommand, Unit>
{
    private readonly IAmazonOrderMatchingService _matchingService;

    public ClearAmazonOrderMatchCommandHandler(IAmazonOrderMatchingService matchingService)
    {
        _matchingService = matchingService;
    }

    public async Task<Unit> Handle(ClearAmazonOrderMatchCommand request, CancellationToken ct)
    {
        await _matchingService.ClearMatchAsync(request.OrderId, ct);
        // MediatR requests need a response type, so Unit.Value is returned as the empty result.
        return Unit.Value;
    }
}
