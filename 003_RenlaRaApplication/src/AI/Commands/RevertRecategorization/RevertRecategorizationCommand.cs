using RenlaRa.Application.Common;

namespace RenlaRa.Application.AI.Commands.RevertRecategorization;

/// <summary>
/// Reverts a recategorization run, restoring all transactions to their previous categories.
/// </summary>
public record RevertRecategorizationCommand(Guid RunId) : ICommand<bool>;
