/*
 * Defines a MediatR request that links an Amazon order to a transaction by id, and a handler that
 * passes its fields unchanged to RecordMatchAsync on the matching service and returns Unit.
 */
using MediatR;
using RenlaRa.Application.Amazon.Interfaces;

namespace RenlaRa.Application.Amazon.Commands;

public record MatchAmazonOrderCommand : IRequest<Unit>
{
    public Guid OrderId { get; init; }
    public Guid TransactionId { get; init; }
    /// <summary>
    /// Defaults to 100 when the sender does not set it.
    /// </summary>
    public int Confidence { get; init; } = 100;
    public string? Notes { get; init; }
}

public class MatchAmazonOrderCommandHandler(IAmazonOrderMatchingService matchingService) : IRequestHandler<MatchAmazonOrderCommand, Unit>
{
    public async Task<Unit> Handle(MatchAmazonOrderCommand request, CancellationToken ct)
    {
        await matchingService.RecordMatchAsync(request.OrderId, request.TransactionId, request.Confidence, request.Notes, ct);
        return Unit.Value;
    }
}
