/*
 * Confirms one detected subscription: loads it by id, marks it confirmed, stages the update and
 * saves through the unit of work, logging the payee on success.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Subscriptions;

namespace RenlaRa.Application.Subscriptions.Commands.ConfirmSubscription;

public class ConfirmSubscriptionCommandHandler(
    IDetectedSubscriptionRepository repository,
    IUnitOfWork unitOfWork,
    ILogger<ConfirmSubscriptionCommandHandler> logger) : IRequestHandler<ConfirmSubscriptionCommand>
{
    public async Task Handle(ConfirmSubscriptionCommand command, CancellationToken cancellationToken)
    {
        var subscription = await repository.GetByIdAsync(
            new DetectedSubscriptionId(command.SubscriptionId),
            cancellationToken);

        // A missing id is only logged; the method returns without saving or throwing.
        if (subscription == null)
        {
            logger.LogWarning("Subscription {Id} not found for confirmation", command.SubscriptionId);
            return;
        }

        // Unlike the bulk handler, exceptions from confirming are not caught here and reach the
        // caller before anything is saved.
        subscription.ConfirmAsSubscription();
        await repository.UpdateAsync(subscription, cancellationToken);
        await unitOfWork.SaveChangesAsync(cancellationToken);

        logger.LogInformation(
            "Confirmed subscription {Id} ({Payee}) as active",
            command.SubscriptionId,
            subscription.PayeeName);
    }
}
