using MediatR;

using RenlaRa.Application.Common;

namespace RenlaRa.Application.Subscriptions.Commands.RenameSubscriptionPayee;

/// <summary>
/// Command to rename a subscription's payee name, setting UserOverride.
/// </summary>
/// <param name="SubscriptionId">The detected subscription identifier.</param>
/// <param name="NewPayeeName">The new payee name to set.</param>
public record RenameSubscriptionPayeeCommand(Guid SubscriptionId, string NewPayeeName) : ICommand;
