namespace RenlaRa.Application.Investments.Records;

/// <summary>
/// Represents a token balance in a watch-only wallet.
/// </summary>
/// <param name="Symbol">Token symbol (e.g., "ETH", "MATIC", "DAI").</param>
/// <param name="Name">Full token name.</param>
/// <param name="Balance">Human-readable balance (already adjusted for decimals).</param>
/// <param name="Decimals">Token decimal places.</param>
/// <param name="ContractAddress">ERC-20 contract address, or null for native tokens.</param>
public record WalletTokenBalance(
    string? Symbol,
    string? Name,
    decimal Balance,
    int Decimals,
    string? ContractAddress
);
