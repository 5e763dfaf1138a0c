/*
 * Carries the id of the detected subscription to reactivate; returns nothing.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Subscriptions.Commands.ReactivateSubscription;

public sealed record ReactivateSubscriptionCommand(Guid SubscriptionId) : ICommand;
