using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Applies a batch of user decisions from the assistant: categories to set, patterns to remember,
/// and transactions the user sent to AI or skipped.
/// </summary>
public record ApplyAssistantDecisionsCommand : ICommand<ApplyDecisionsResult>
{
    public IReadOnlyList<UserDecision> Decisions { get; init; } = [];
}
