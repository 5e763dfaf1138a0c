/*
 * Confirms a list of detected subscriptions one at a time, skipping ids that are missing or whose
 * confirmation throws InvalidOperationException, then saves once and logs the success count.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Subscriptions;

namespace RenlaRa.Application.Subscriptions.Commands.BulkConfirmSubscriptions;

public class BulkConfirmSubscriptionsCommandHandler(
    IDetectedSubscriptionRepository repository,
    IUnitOfWork unitOfWork,
    ILogger<BulkConfirmSubscriptionsCommandHandler> logger) : IRequestHandler<BulkConfirmSubscriptionsCommand>
{
    public async Task Handle(BulkConfirmSubscriptionsCommand command, CancellationToken cancellationToken)
    {
        var confirmed = 0;
        // Duplicate ids are processed and counted again; an empty list still reaches the save and
        // logs 0/0.
        foreach (var id in command.SubscriptionIds)
        {
            var subscription = await repository.GetByIdAsync(
                new DetectedSubscriptionId(id),
                cancellationToken);

            if (subscription == null)
            {
                logger.LogWarning("Subscription {Id} not found during bulk confirm", id);
                continue;
            }

            // Catching only InvalidOperationException lets the loop go on to the next id; any
            // other exception escapes before the save.
            try
            {
                subscription.ConfirmAsSubscription();
                await repository.UpdateAsync(subscription, cancellationToken);
                confirmed++;
            }
            catch (InvalidOperationException ex)
            {
                logger.LogWarning(ex, "Could not confirm subscription {Id} ({Payee})", id, subscription.PayeeName);
            }
        }

        await unitOfWork.SaveChangesAsync(cancellationToken);
        // Example: three ids, one missing and one rejected, log 1/3.
        logger.LogInformation("Bulk confirmed {Count}/{Total} subscriptions", confirmed, command.SubscriptionIds.Count);
    }
}
