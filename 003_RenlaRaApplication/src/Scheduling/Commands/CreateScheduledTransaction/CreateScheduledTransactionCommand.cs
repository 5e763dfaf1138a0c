using RenlaRa.Application.Common;
using RenlaRa.Application.Scheduling.DTOs;

namespace RenlaRa.Application.Scheduling.Commands.CreateScheduledTransaction;

/// <summary>Command to create a new scheduled transaction.</summary>
public record CreateScheduledTransactionCommand(CreateScheduledTransactionRequest Request) : ICommand<Guid>;
