/*
 * Request naming a wallet connection to delete by its identifier.
 */
using MediatR;

namespace RenlaRa.Application.Investments.Commands.RemoveWalletConnection;

public record RemoveWalletConnectionCommand(Guid WalletConnectionId) : IRequest;
