using RenlaRa.Application.Common;

namespace RenlaRa.Application.Subscriptions.Commands.DeactivateSubscription;

/// <summary>
/// Deactivates a subscription.
/// </summary>
public record DeactivateSubscriptionCommand(Guid SubscriptionId) : ICommand;
