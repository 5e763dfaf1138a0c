/*
 * Deletes a stored Amazon order through a MediatR command, refusing when the order is missing or
 * still linked to a transaction. The handler loads the order by a typed id, checks the link, then
 * deletes and saves. Both refusals come back as a failed result with a message instead of an
 * exception.
 */
namespace RenlaRa.Application.Amazon.Commands;

using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Amazon;

public record DeleteAmazonOrderCommand : IRequest<DeleteAmazonOrderResult>
{
    public Guid OrderId { get; init; }
}

public record DeleteAmazonOrderResult
{
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }

    public static DeleteAmazonOrderResult Succeeded() => new()
    {
        Success = true
    };

    public static DeleteAmazonOrderResult Failed(string message) => new()
    {
        Success = false,
        ErrorMessage = message
    };
}

public class DeleteAmazonOrderCommandHandler : IRequestHandler<DeleteAmazonOrderCommand, DeleteAmazonOrderResult>
{
    private readonly IAmazonOrderRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteAmazonOrderCommandHandler(
        IAmazonOrderRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<DeleteAmazonOrderResult> Handle(DeleteAmazonOrderCommand request, CancellationToken ct)
    {
        // The raw Guid is wrapped in AmazonOrderId because the repository looks orders up by that
        // typed id.
        var order = await _repository.GetByIdAsync(new AmazonOrderId(request.OrderId), ct);
        if (order is null)
        {
            return DeleteAmazonOrderResult.Failed("Order not found.");
        }

        // Any matched transaction blocks deletion, and the message tells the caller to clear the
        // match before retrying.
        if (order.MatchedTransactionId != null)
        {
            return DeleteAmazonOrderResult.Failed("Cannot delete an order that is linked to a transaction. Clear the match first.");
        }

        _repository.Delete(order);
        // The removal is committed by this save on the shared unit of work, after which success is
        // reported.
        await _unitOfWork.SaveChangesAsync(ct);

        return DeleteAmazonOrderResult.Succeeded();
    }
}
