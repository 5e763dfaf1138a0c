/*
 * Wraps an update request in a record that implements ICommand, so the whole update is passed as
 * one value.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Scheduling.DTOs;
namespace RenlaRa.Application.Scheduling.Commands.UpdateScheduledTransaction;
public record UpdateScheduledTransactionCommand(UpdateScheduledTransactionRequest Request) : ICommand;
