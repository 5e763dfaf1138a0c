using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Commands.RenameAccount;

/// <summary>
/// Command to rename an existing account.
/// </summary>
public record RenameAccountCommand(Guid Id, string NewName) : ICommand<Unit>;
