using RenlaRa.Application.Common;

namespace RenlaRa.Application.Statements.Commands.SaveStatementFetchProfile;

/// <summary>
/// Settings for an account's statement fetch profile; the handler returns the profile's Guid.
/// </summary>
public record SaveStatementFetchProfileCommand(
    Guid AccountId,
    string? StatementsPageUrl,
    string? StatementLinkSelector,
    string? DateTextSelector,
    string? DateFormat,
    string? Notes) : ICommand<Guid>;
