/*
 * Carries a CreateTransactionRequest as a command that yields a Guid when handled.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Application.Transactions.Commands.CreateTransaction;

public record CreateTransactionCommand(CreateTransactionRequest Request) : ICommand<Guid>;
