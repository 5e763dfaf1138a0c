using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Accounts.DTOs;

namespace RenlaRa.Application.Accounts.Commands.UpdateAccount;

/// <summary>
/// Command to update an existing account.
/// </summary>
public record UpdateAccountCommand(
    Guid Id,
    UpdateAccountRequest Request
) : ICommand<Unit>;
