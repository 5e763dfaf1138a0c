using RenlaRa.Application.Common;

namespace RenlaRa.Application.Scheduling.Commands.DeleteScheduledTransaction;

/// <summary>Command to delete a scheduled transaction.</summary>
public record DeleteScheduledTransactionCommand(Guid Id) : ICommand;
