using MediatR;

namespace RenlaRa.Application.Investments.Commands.AddLinkedBrokerAccounts;

/// <summary>
/// Command to add new linked broker accounts to an existing connection.
/// Use this when new accounts are detected after a refresh.
/// </summary>
public record AddLinkedBrokerAccountsCommand : IRequest<int>
{
    /// <summary>
    /// The ID of the broker connection (local GUID).
    /// </summary>
    public Guid ConnectionId { get; init; }

    /// <summary>
    /// The new accounts discovered from the provider.
    /// </summary>
    public IEnumerable<LinkedBrokerAccountInput> Accounts { get; init; } = [];
}
