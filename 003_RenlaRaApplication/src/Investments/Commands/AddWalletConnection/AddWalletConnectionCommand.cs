/*
 * Holds the wallet address, chain number, label and owning account id needed to create one wallet
 * connection.
 */
using MediatR;

namespace RenlaRa.Application.Investments.Commands.AddWalletConnection;

public record AddWalletConnectionCommand : IRequest<Guid>
{
    public string Address { get; init; } = string.Empty;
    public int Chain { get; init; }
    public string Label { get; init; } = string.Empty;
    public Guid AccountId { get; init; }
}
