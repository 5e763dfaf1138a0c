namespace RenlaRa.Application.Investments.Records;

/// <summary>
/// Result of a wallet synchronization operation.
/// </summary>
/// <param name="Balances">List of token balances found in the wallet.</param>
/// <param name="Error">Error message if the sync failed, otherwise null.</param>
public record WalletSyncResult(
    IReadOnlyList<WalletTokenBalance>? Balances,
    string? Error
)
{
    /// <summary>
    /// Whether the sync completed successfully (balances were fetched without error).
    /// A successful sync may still return zero balances if the wallet is empty.
    /// </summary>
    public bool IsSuccess => Error is null;

    /// <summary>
    /// Creates a successful sync result.
    /// </summary>
    public static WalletSyncResult Success(IReadOnlyList<WalletTokenBalance> balances) =>
        new(balances, null);

    /// <summary>
    /// Creates a failed sync result.
    /// </summary>
    public static WalletSyncResult Failed(string error) =>
        new(Array.Empty<WalletTokenBalance>(), error);
}
