/*
 * Carries an account Guid and an optional folder and file name.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Accounts.Commands.SetAccountStatementFetchLocation;

public record SetAccountStatementFetchLocationCommand(Guid AccountId, string? Folder, string? FileName) : ICommand;
