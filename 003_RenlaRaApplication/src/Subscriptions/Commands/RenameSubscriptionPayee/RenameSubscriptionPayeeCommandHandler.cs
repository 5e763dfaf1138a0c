/*
 * Loads one detected subscription by id and hands the requested name to the entity's RenamePayee
 * method. It then updates and saves the entity, and logs the name before and after the change. An
 * unknown id only logs a warning and returns without an error.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Subscriptions;

namespace RenlaRa.Application.Subscriptions.Commands.RenameSubscriptionPayee;

public class RenameSubscriptionPayeeCommandHandler : IRequestHandler<RenameSubscriptionPayeeCommand>
{
    private readonly IDetectedSubscriptionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<RenameSubscriptionPayeeCommandHandler> _logger;

    public RenameSubscriptionPayeeCommandHandler(
        IDetectedSubscriptionRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<RenameSubscriptionPayeeCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(RenameSubscriptionPayeeCommand command, CancellationToken cancellationToken)
    {
        var subscription = await _repository.GetByIdAsync(
            new DetectedSubscriptionId(command.SubscriptionId), cancellationToken);

        if (subscription is null)
        {
            _logger.LogWarning("Subscription {Id} not found for rename", command.SubscriptionId);
            return;
        }

        // Captured before RenamePayee runs, because PayeeName may hold the new value afterwards.
        var oldName = subscription.PayeeName;
        subscription.RenamePayee(command.NewPayeeName);
        await _repository.UpdateAsync(subscription, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The new name logged is the requested text, not the entity's stored PayeeName, so any
        // change RenamePayee makes to it is not shown here.
        _logger.LogInformation(
            "Renamed subscription {Id} from '{OldName}' to '{NewName}'",
            command.SubscriptionId, oldName, command.NewPayeeName);
    }
}
