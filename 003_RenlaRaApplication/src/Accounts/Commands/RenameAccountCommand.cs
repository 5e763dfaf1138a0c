/*
 * Declares a rename command carrying the account's Guid and new name.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Commands;

public record RenameAccountCommand(Guid Id, string NewName) : ICommand;
