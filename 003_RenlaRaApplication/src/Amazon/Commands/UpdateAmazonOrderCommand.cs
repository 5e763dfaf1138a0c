/*
 * Defines a MediatR request carrying a full set of Amazon order details, and a handler that loads
 * the order by id, overwrites its details in one UpdateDetails call and then saves through the
 * unit of work. The boolean result reports whether the order was found.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Application.Amazon.Commands;

public record UpdateAmazonOrderCommand : IRequest<bool>
{
    public Guid OrderId { get; init; }
    public string? AmazonOrderId { get; init; }
    public DateOnly OrderDate { get; init; }
    public DateOnly ShipDate { get; init; }
    public decimal SubTotal { get; init; } 
    public decimal ShippingTotal { get; init; } 
    public decimal TaxTotal { get; init; } 
    public decimal GrandTotal { get; init; }
    public string? PaymentMethod { get; init; }
    public string? ShipTo { get; init; }
    public string? Notes { get; init; }
}

public class UpdateAmazonOrderCommandHandler(IAmazonOrderRepository repository, IUnitOfWork unitOfWork)
    : IRequestHandler<UpdateAmazonOrderCommand, bool>
{
    public async Task<bool> Handle(UpdateAmazonOrderCommand request, CancellationToken ct)
    {
        // The raw Guid is wrapped in the AmazonOrderId id type, while the request's string
        // AmazonOrderId property is a separate value passed to UpdateDetails.
        var order = await repository.GetByIdAsync(new AmazonOrderId(request.OrderId), ct);
        if (order is null) return false;
        
        order.UpdateDetails(
            request.AmazonOrderId, request.OrderDate, request.ShipDate, request.SubTotal, request.ShippingTotal,
            request.TaxTotal, request.GrandTotal, request.PaymentMethod, request.ShipTo, request.Notes);
            
        await unitOfWork.SaveChangesAsync(ct);
        return true;
    }
}
