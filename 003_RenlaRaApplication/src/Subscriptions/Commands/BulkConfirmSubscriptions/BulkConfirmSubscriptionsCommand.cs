using RenlaRa.Application.Common;

namespace RenlaRa.Application.Subscriptions.Commands.BulkConfirmSubscriptions;

/// <summary>
/// Confirms multiple subscriptions.
/// </summary>
public record BulkConfirmSubscriptionsCommand(IReadOnlyList<Guid> SubscriptionIds) : ICommand;
