/*
 * Dismisses an Amazon order from matching through a MediatR command. The handler forwards the
 * order id to the matching service and returns no data.
 */
namespace RenlaRa.Application.Amazon.Commands;

using MediatR;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Domain.Amazon;

/// <summary>
/// Dismisses an Amazon order from matching without deleting it.
/// </summary>
public record DismissAmazonOrderCommand : IRequest<Unit>
{
    public Guid OrderId { get; init; }
    public string? Reason { get; init; }
}

public class DismissAmazonOrderCommandHandler : IRequestHandler<DismissAmazonOrderCommand, Unit>
{
    private readonly IAmazonOrderMatchingService _matchingService;

    public DismissAmazonOrderCommandHandler(IAmazonOrderMatchingService matchingService)
    {
        _matchingService = matchingService;
    }

    public async Task<Unit> Handle(DismissAmazonOrderCommand request, CancellationToken cancellationToken)
    {
        // The cancellation token is passed to the service, and the handler completes only after
        // the dismissal call has finished.
        await _matchingService.DismissOrderAsync(request.OrderId, cancellationToken);
        return Unit.Value;
    }
}
