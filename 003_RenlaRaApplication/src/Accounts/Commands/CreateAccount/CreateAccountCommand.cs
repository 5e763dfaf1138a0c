using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Commands.CreateAccount;

/// <summary>
/// Command to create a new account.
/// </summary>
public record CreateAccountCommand(CreateAccountRequest Request) : ICommand<Guid>;
