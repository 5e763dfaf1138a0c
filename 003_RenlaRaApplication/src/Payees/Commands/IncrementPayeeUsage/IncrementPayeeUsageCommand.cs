using MediatR;

namespace RenlaRa.Application.Payees.Commands.IncrementPayeeUsage;

/// <summary>
/// Command to increment the usage count of a payee (called when used in a transaction)
/// </summary>
public record IncrementPayeeUsageCommand(Guid PayeeId) : Common.ICommand<Unit>;
