/*
 * Asks for a payee's default category and business type to be set.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Commands.SetPayeeDefaults;

public record SetPayeeDefaultsCommand(
    Guid PayeeId,
    Guid CategoryId,
    BusinessType BusinessType) : ICommand<Unit>;
