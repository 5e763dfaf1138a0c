/*
 * Loads one detected subscription by the command's id and lets the entity's Reactivate method
 * change its state. It then passes the entity to UpdateAsync and commits with a single
 * SaveChangesAsync. An unknown id only logs a warning and returns, so the caller gets no error and
 * cannot tell it apart from a successful reactivation.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Subscriptions;

namespace RenlaRa.Application.Subscriptions.Commands.ReactivateSubscription;

public class ReactivateSubscriptionCommandHandler : IRequestHandler<ReactivateSubscriptionCommand>
{
    private readonly IDetectedSubscriptionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ReactivateSubscriptionCommandHandler> _logger;

    public ReactivateSubscriptionCommandHandler(
        IDetectedSubscriptionRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<ReactivateSubscriptionCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(ReactivateSubscriptionCommand command, CancellationToken cancellationToken)
    {
        var subscription = await _repository.GetByIdAsync(
            new DetectedSubscriptionId(command.SubscriptionId), cancellationToken);

        if (subscription is null)
        {
            _logger.LogWarning("Subscription {Id} not found for reactivation", command.SubscriptionId);
            return;
        }

        // Reactivate runs on the loaded entity before UpdateAsync and the save, so an exception
        // from it leaves nothing written.
        subscription.Reactivate();
        await _repository.UpdateAsync(subscription, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Reactivated subscription {Id} ({Payee})",
            command.SubscriptionId, subscription.PayeeName);
    }
}
