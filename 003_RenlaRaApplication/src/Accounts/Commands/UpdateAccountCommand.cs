/*
 * Pairs an account Guid with an UpdateAccountDto of new values.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Accounts.DTOs;

namespace RenlaRa.Application.Accounts.Commands;

public record UpdateAccountCommand(Guid Id, UpdateAccountDto Account) : ICommand;
