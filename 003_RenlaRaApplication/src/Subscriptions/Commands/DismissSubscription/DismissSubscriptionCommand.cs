/*
 * Carries the id of the detected subscription to dismiss; returns nothing.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Subscriptions.Commands.DismissSubscription;

public sealed record DismissSubscriptionCommand(Guid SubscriptionId) : ICommand;
