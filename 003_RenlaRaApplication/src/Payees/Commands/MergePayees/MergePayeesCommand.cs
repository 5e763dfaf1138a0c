/*
 * Carries a request to fold one or more payees into a winner, optionally renaming the winner.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Payees.DTOs;

namespace RenlaRa.Application.Payees.Commands.MergePayees;

public record MergePayeesCommand(
    Guid WinnerPayeeId,
    IReadOnlyList<Guid> LoserPayeeIds,
    string? CanonicalName = null) : ICommand<MergePayeesResultDto>;
