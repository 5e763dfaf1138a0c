/*
 * Defines a MediatR command with no result that carries the identifier of the bill reminder to
 * delete.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Billing.Commands.DeleteBillReminder;

public record DeleteBillReminderCommand(Guid Id) : ICommand;
