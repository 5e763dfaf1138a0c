using MediatR;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Application.Amazon.Queries;

/// <summary>
/// Query to get the earliest Amazon order date in the system
/// </summary>
public record GetEarliestAmazonOrderDateQuery : IRequest<DateOnly?>;

/// <summary>
/// Returns null when there are no orders to take a ship date from.
/// </summary>
public class GetEarliestAmazonOrderDateQueryHandler : IRequestHandler<GetEarliestAmazonOrderDateQuery, DateOnly?>
{
    private readonly IAmazonOrderRepository _repository;

    public GetEarliestAmazonOrderDateQueryHandler(IAmazonOrderRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// The "order date" here is the ship date, not the date the order was placed.
    /// </summary>
    public async Task<DateOnly?> Handle(GetEarliestAmazonOrderDateQuery request, CancellationToken ct)
    {
        return await _repository.GetEarliestShipDateAsync(ct);
    }
}

/// <summary>
/// Query to get the latest Amazon order date in the system
/// </summary>
public record GetLatestAmazonOrderDateQuery : IRequest<DateOnly?>;

/// <summary>
/// Returns null when there are no orders; pairs with the earliest-date query to give the range of
/// imported orders.
/// </summary>
public class GetLatestAmazonOrderDateQueryHandler : IRequestHandler<GetLatestAmazonOrderDateQuery, DateOnly?>
{
    private readonly IAmazonOrderRepository _repository;

    public GetLatestAmazonOrderDateQueryHandler(IAmazonOrderRepository repository)
    {
        _repository = repository;
    }

    public async Task<DateOnly?> Handle(GetLatestAmazonOrderDateQuery request, CancellationToken ct)
    {
        return await _repository.GetLatestShipDateAsync(ct);
    }
}
