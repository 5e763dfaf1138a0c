using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Application.Amazon.Services;

public partial class AmazonOrderMatchingService
{
    /// <summary>
    /// Takes an Amazon order out of matching without deleting it. The order keeps its data and can
    /// be restored later.
    /// </summary>
    public async Task DismissOrderAsync(Guid orderId, CancellationToken cancellationToken = default)
    {
        var order = await _orderRepository.GetByIdAsync(new AmazonOrderId(orderId), cancellationToken);
        if (order is null)
        {
            throw new InvalidOperationException($"Order {orderId} not found.");
        }

        order.Dismiss();
        _orderRepository.Update(order);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Dismissed Amazon order {OrderId}", order.OrderId);
    }
}
