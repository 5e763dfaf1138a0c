/*
 * Creates split transactions for an Amazon order through a MediatR command. The handler forwards
 * the order id and optional default category to the matching service and returns the Guid that the
 * service yields.
 */
namespace RenlaRa.Application.Amazon.Commands;

using MediatR;
using RenlaRa.Application.Amazon.Interfaces;

/// <summary>
/// Splits a matched Amazon order into multiple transactions by category.
/// </summary>
public record CreateAmazonOrderSplitsCommand : IRequest<Guid>
{
    public Guid OrderId { get; init; }
    /// <summary>
    /// Optional; a null value is passed to the service unchanged.
    /// </summary>
    public Guid? DefaultCategoryId { get; init; }
}

public class CreateAmazonOrderSplitsCommandHandler : IRequestHandler<CreateAmazonOrderSplitsCommand, Guid>
{
    private readonly IAmazonOrderMatchingService _matchingService;

    public CreateAmazonOrderSplitsCommandHandler(IAmazonOrderMatchingService matchingService)
    {
        _matchingService = matchingService;
    }

    public async Task<Guid> Handle(CreateAmazonOrderSplitsCommand request, CancellationToken ct)
    {
        // The returned Guid comes straight from the service, and this handler adds no checks of
        // its own.
        return await _matchingService.CreateSplitTransactionAsync(
            orderId: request.OrderId,
            defaultCategoryId: request.DefaultCategoryId,
            cancellationToken: ct);
    }
}
