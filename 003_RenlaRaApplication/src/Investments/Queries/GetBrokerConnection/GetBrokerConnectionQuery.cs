/*
 * Request for one broker connection of a provider; the flag, true by default, picks which
 * repository lookup the handler uses.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.GetBrokerConnection;

public record GetBrokerConnectionQuery : IRequest<BrokerConnectionDto?>
{
    public BrokerProvider Provider { get; init; }
    public bool IncludeLinkedAccounts { get; init; } = true;
}
