/*
 * Loads one detected subscription by the command's id and lets the entity's Dismiss method change
 * its state. It then passes the entity to UpdateAsync and commits with a single SaveChangesAsync.
 * An unknown id only logs a warning and returns, so the caller gets no error and cannot tell it
 * apart from a successful dismissal.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Subscriptions;

namespace RenlaRa.Application.Subscriptions.Commands.DismissSubscription;

public class DismissSubscriptionCommandHandler : IRequestHandler<DismissSubscriptionCommand>
{
    private readonly IDetectedSubscriptionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<DismissSubscriptionCommandHandler> _logger;

    public DismissSubscriptionCommandHandler(
        IDetectedSubscriptionRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<DismissSubscriptionCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(DismissSubscriptionCommand command, CancellationToken cancellationToken)
    {
        var subscription = await _repository.GetByIdAsync(
            new DetectedSubscriptionId(command.SubscriptionId), cancellationToken);

        if (subscription is null)
        {
            _logger.LogWarning("Subscription {Id} not found for dismissal", command.SubscriptionId);
            return;
        }

        // The state change comes before UpdateAsync and the save, so nothing is written if Dismiss
        // throws.
        subscription.Dismiss();
        await _repository.UpdateAsync(subscription, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Dismissed subscription {Id} ({Payee})",
            command.SubscriptionId, subscription.PayeeName);
    }
}
