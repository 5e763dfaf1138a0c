/*
 * Describes a partial update to one broker connection: a sync outcome and an optional status
 * change.
 */
using MediatR;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.UpdateBrokerConnection;

public record UpdateBrokerConnectionCommand : IRequest<bool>
{
    public required Guid ConnectionId { get; init; }
    /// <summary>
    /// Null leaves the status unchanged; the handler ignores statuses it has no case for.
    /// </summary>
    public BrokerConnectionStatus? Status { get; init; }
    public bool RecordSuccessfulSync { get; init; }
    public string? ErrorMessage { get; init; }
}
