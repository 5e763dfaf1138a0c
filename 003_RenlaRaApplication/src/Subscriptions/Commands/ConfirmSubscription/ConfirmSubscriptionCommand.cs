using RenlaRa.Application.Common;

namespace RenlaRa.Application.Subscriptions.Commands.ConfirmSubscription;

/// <summary>
/// Confirms a subscription.
/// </summary>
public record ConfirmSubscriptionCommand(Guid SubscriptionId) : ICommand;
