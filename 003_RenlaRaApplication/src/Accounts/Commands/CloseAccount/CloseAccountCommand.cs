using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Commands.CloseAccount;

/// <summary>
/// Command to close an account.
/// </summary>
public record CloseAccountCommand(Guid Id) : ICommand<Unit>;
