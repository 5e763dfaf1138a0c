/*
 * Defines the request that syncs holdings for one wallet connection, and its result record, which
 * reports how many tokens were found and how many holdings were created or updated, or an error
 * message.
 */
using MediatR;

namespace RenlaRa.Application.Investments.Commands.SyncWalletHoldings;

public record SyncWalletHoldingsCommand(Guid WalletConnectionId) : IRequest<SyncWalletHoldingsResult>;

public record SyncWalletHoldingsResult(
    bool Success,
    int TokensFound,
    int HoldingsCreated,
    int HoldingsUpdated,
    string? ErrorMessage)
{
    public static SyncWalletHoldingsResult Ok(int found, int created, int updated) =>
        new(true, found, created, updated, null);

    /// <summary>
    /// A failure always reports zero counts, so callers should read ErrorMessage rather than the
    /// counts when Success is false.
    /// </summary>
    public static SyncWalletHoldingsResult Failed(string error) =>
        new(false, 0, 0, 0, error);
}
