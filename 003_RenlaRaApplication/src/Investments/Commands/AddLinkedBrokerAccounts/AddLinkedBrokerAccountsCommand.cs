using MediatR;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.AddLinkedBrokerAccounts;

/// <summary>
/// Command to link multiple discovered broker accounts.
/// </summary>
public record AddLinkedBrokerAccountsCommand : IRequest<int>
{
    public required Guid ConnectionId { get; init; }
    public required IReadOnlyList<LinkedBrokerAccountInput> Accounts { get; init; }
}

/// <summary>
/// Input for linking a single broker account.
/// </summary>
public record LinkedBrokerAccountInput
{
    public required string ExternalAccountId { get; init; }
    public required string Name { get; init; }
    public string? AccountType { get; init; }
    public string? Mask { get; init; }
    /// <summary>
    /// Defaults to USD when the caller gives no currency.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";
    /// <summary>
    /// Null means no existing internal account was chosen for this broker account.
    /// </summary>
    public Guid? InternalAccountId { get; init; }
    /// <summary>
    /// Accounts are enabled by default unless the caller turns them off.
    /// </summary>
    public bool IsEnabled { get; init; } = true;
    public decimal? TotalValue { get; init; }
    public decimal? CashBalance { get; init; }
}
