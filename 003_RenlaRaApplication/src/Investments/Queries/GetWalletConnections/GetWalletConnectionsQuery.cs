/*
 * Lists every wallet connection the repository returns, unfiltered and unpaged, as
 * WalletConnectionDto records.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetWalletConnections;

/// <summary>
/// Carries no parameters, so each request returns the full set.
/// </summary>
public record GetWalletConnectionsQuery : IRequest<IReadOnlyList<WalletConnectionDto>>;

public class GetWalletConnectionsQueryHandler : IRequestHandler<GetWalletConnectionsQuery, IReadOnlyList<WalletConnectionDto>>
{
    private readonly IWalletConnectionRepository _walletConnectionRepository;

    public GetWalletConnectionsQueryHandler(IWalletConnectionRepository walletConnectionRepository)
    {
        _walletConnectionRepository = walletConnectionRepository;
    }

    public async Task<IReadOnlyList<WalletConnectionDto>> Handle(GetWalletConnectionsQuery request, CancellationToken cancellationToken)
    {
        var connections = await _walletConnectionRepository.GetAllAsync(cancellationToken);

        // Output order is whatever the repository returns, since nothing is sorted here. Id and
        // AccountId are unwrapped to their Value, and ChainName is the ToString text of Chain,
        // sent alongside Chain itself.
        return connections.Select(c => new WalletConnectionDto
        {
            Id = c.Id.Value,
            Address = c.Address,
            Chain = c.Chain,
            ChainName = c.Chain.ToString(),
            Label = c.Label,
            AccountId = c.AccountId.Value,
            LastSyncDate = c.LastSyncDate,
            LastError = c.LastError,
            IsEnabled = c.IsEnabled
        }).ToList();
    }
}
