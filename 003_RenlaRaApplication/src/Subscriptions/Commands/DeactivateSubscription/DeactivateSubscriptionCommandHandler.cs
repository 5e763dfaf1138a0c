/*
 * Deactivates one detected subscription: loads it by id, calls Deactivate, stages the update and
 * saves through the unit of work, logging the payee on success.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Subscriptions;

namespace RenlaRa.Application.Subscriptions.Commands.DeactivateSubscription;

public class DeactivateSubscriptionCommandHandler(
    IDetectedSubscriptionRepository repository,
    IUnitOfWork unitOfWork,
    ILogger<DeactivateSubscriptionCommandHandler> logger) : IRequestHandler<DeactivateSubscriptionCommand>
{
    public async Task Handle(DeactivateSubscriptionCommand command, CancellationToken cancellationToken)
    {
        var subscription = await repository.GetByIdAsync(
            new DetectedSubscriptionId(command.SubscriptionId),
            cancellationToken);

        // A missing id is only logged; the method returns without saving or throwing.
        if (subscription == null)
        {
            logger.LogWarning("Subscription {Id} not found for deactivation", command.SubscriptionId);
            return;
        }

        // Exceptions from Deactivate are not caught, so they reach the caller and the save is
        // skipped.
        subscription.Deactivate();
        await repository.UpdateAsync(subscription, cancellationToken);
        await unitOfWork.SaveChangesAsync(cancellationToken);

        logger.LogInformation(
            "Deactivated subscription {Id} ({Payee})",
            command.SubscriptionId,
            subscription.PayeeName);
    }
}
