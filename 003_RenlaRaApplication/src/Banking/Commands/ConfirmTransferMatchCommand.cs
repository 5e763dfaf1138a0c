/*
 * MediatR request to confirm a transfer match, given by three optional identifiers.
 */
using MediatR;

namespace RenlaRa.Application.Banking.Commands;

public record ConfirmTransferMatchCommand(
    Guid? TransferLinkId = null,
    Guid? OutgoingTransactionId = null,
    Guid? IncomingTransactionId = null
) : MediatR.IRequest<ConfirmTransferResult>;
