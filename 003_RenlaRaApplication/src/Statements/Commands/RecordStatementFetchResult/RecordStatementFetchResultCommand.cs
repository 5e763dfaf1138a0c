using RenlaRa.Application.Common;

namespace RenlaRa.Application.Statements.Commands.RecordStatementFetchResult;

/// <summary>
/// Outcome of one statement fetch for an account, with an optional failure reason.
/// </summary>
public record RecordStatementFetchResultCommand(
    Guid AccountId,
    bool Success,
    string? FailureReason) : ICommand;
