/*
 * Request naming, by raw Guid, the payee that the delete handler removes.
 */
using MediatR;

namespace RenlaRa.Application.Payees.Commands.DeletePayeeMaster;

public record DeletePayeeMasterCommand(Guid PayeeId) : Common.ICommand;
