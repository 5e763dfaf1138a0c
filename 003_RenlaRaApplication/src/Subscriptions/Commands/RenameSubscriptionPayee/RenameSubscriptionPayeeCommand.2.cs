/*
 * Carries the subscription id and the payee name to apply.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Subscriptions.Commands.RenameSubscriptionPayee;

public sealed record RenameSubscriptionPayeeCommand(Guid SubscriptionId, string NewPayeeName) : ICommand;
