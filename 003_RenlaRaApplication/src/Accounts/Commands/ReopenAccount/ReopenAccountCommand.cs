using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Commands.ReopenAccount;

/// <summary>
/// Command representing an account reopen request.
/// The account will be restored to active status.
/// </summary>
public record ReopenAccountCommand(Guid Id) : ICommand<Unit>;
