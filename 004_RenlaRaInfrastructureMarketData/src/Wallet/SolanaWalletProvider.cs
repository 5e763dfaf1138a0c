/*
 * Implements the wallet balance provider for Solana with two JSON-RPC POST calls in sequence: one
 * for the native balance, then one listing the owner's token accounts in parsed form. The address
 * is checked first, and an invalid one yields a failed result with no request sent. Results of
 * both calls are merged into one list. A JSON-RPC error object in either response is logged and
 * only removes that call's rows. HTTP failures, rate limiting and cancellation become a failed
 * result. Token rows are identified by mint address.
 */
namespace RenlaRa.Infrastructure.MarketData.Wallet;

using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Investments.Interfaces;
using RenlaRa.Application.Investments.Records;
using RenlaRa.Domain.Investments;

/// <summary>
/// Reads native SOL balance and SPL token balances using the Solana JSON-RPC API at
/// https://api.mainnet-beta.solana.com.
/// </summary>
internal sealed class SolanaWalletProvider : IWalletBalanceProvider
{
    private const string RpcUrl = "https://api.mainnet-beta.solana.com";
    /// <summary>
    /// Sent as the programId filter of getTokenAccountsByOwner, which restricts the listing to
    /// token accounts under this program.
    /// </summary>
    private const string TokenProgramId = "TokenkegQfeZyiNwAJbNbGKPFXCWuBvf9Ss623VQ5DA";
    private readonly HttpClient _httpClient;
    private readonly ILogger<SolanaWalletProvider> _logger;

    public SolanaWalletProvider(HttpClient httpClient, ILogger<SolanaWalletProvider> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    /// <summary>
    /// The factory uses this value as the dictionary key that routes Solana requests to this
    /// provider.
    /// </summary>
    public BlockchainNetwork Network => BlockchainNetwork.Solana;

    public bool ValidateAddress(string address) =>
        AddressValidator.IsValid(BlockchainNetwork.Solana, address);

    public async Task<WalletSyncResult> GetBalancesAsync(string address, CancellationToken ct = default)
    {
        if (!this.ValidateAddress(address))
            return WalletSyncResult.Failed($"Invalid Solana address: {address}");

        try
        {
            var balances = new List<WalletTokenBalance>();

            // Fetch native SOL balance
            var solBalance = await this.GetNativeSolBalanceAsync(address, ct);
            // A null from the native lookup (RPC error, or no result.value) only leaves out the
            // SOL row, and token balances are still fetched. SOL uses 9 decimals, and the last
            // argument, which holds the mint on token rows, is null.
            if (solBalance.HasValue)
                balances.Add(new WalletTokenBalance("SOL", "Solana", solBalance.Value, 9, null));

            // Fetch SPL token balances
            var splBalances = await this.GetSplTokenBalancesAsync(address, ct);
            balances.AddRange(splBalances);

            // Only the first ten characters of the address go into the log.
            this._logger.LogInformation("Solana: fetched {Count} balances for {Address}", balances.Count, address[..10] + "...");
            return WalletSyncResult.Success(balances);
        }
        catch (OperationCanceledException)
        {
            this._logger.LogDebug("Solana balance fetch was cancelled");
            return WalletSyncResult.Failed("Operation was cancelled.");
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.TooManyRequests)
        {
            // Only a 429 thrown by EnsureSuccessStatusCode gets the rate-limit message; other HTTP
            // errors reach the general handler below.
            this._logger.LogWarning("Solana RPC rate limit reached");
            return WalletSyncResult.Failed("Solana RPC rate limit reached. Please try again later.");
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Failed to fetch Solana balances for {Address}", address[..10] + "...");
            return WalletSyncResult.Failed($"Failed to fetch Solana balances: {ex.Message}");
        }
    }

    /// <summary>
    /// Calls getBalance with the address as its only parameter and converts the value from lamports
    /// to SOL. Returns null on an RPC error object or a missing result.value, and throws on a
    /// non-success status or a value that is not a number.
    /// </summary>
    private async Task<decimal?> GetNativeSolBalanceAsync(string address, CancellationToken ct)
    {
        // The anonymous member is written @params because params is a C# keyword; it serializes as
        // "params".
        var payload = JsonSerializer.Serialize(new
        {
            jsonrpc = "2.0",
            id = 1,
            method = "getBalance",
            @params = new object[] { address },
        });

        using var content = new StringContent(payload, Encoding.UTF8, "application/json");
        using var response = await this._httpClient.PostAsync(RpcUrl, content, ct);
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct);
        using var doc = JsonDocument.Parse(json);

        if (doc.RootElement.TryGetProperty("error", out var error))
        {
            var message = error.ToString();
            this._logger.LogWarning("Solana getBalance error: {Error}", message);
            return null;
        }

        if (doc.RootElement.TryGetProperty("result", out var result)
            && result.TryGetProperty("value", out var value))
        {
            var lamports = value.GetInt64();
            // Decimal division keeps the fraction exact: 2,500,000,000 lamports gives 2.5.
            return lamports / 1_000_000_000m; // 1 SOL = 1,000,000,000 lamports
        }

        return null;
    }

    /// <summary>
    /// Lists token accounts for the owner with jsonParsed encoding and keeps each one with a
    /// positive amount. An RPC error or a missing result.value yields an empty list, not an
    /// exception.
    /// </summary>
    private async Task<List<WalletTokenBalance>> GetSplTokenBalancesAsync(string address, CancellationToken ct)
    {
        var balances = new List<WalletTokenBalance>();

        var payload = JsonSerializer.Serialize(new
        {
            jsonrpc = "2.0",
            id = 1,
            method = "getTokenAccountsByOwner",
            @params = new object[]
            {
                address,
                new { programId = TokenProgramId },
                new { encoding = "jsonParsed" }
            },
        });

        using var content = new StringContent(payload, Encoding.UTF8, "application/json");
        using var response = await this._httpClient.PostAsync(RpcUrl, content, ct);
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct);
        using var doc = JsonDocument.Parse(json);

        if (doc.RootElement.TryGetProperty("error", out var error))
        {
            var message = error.ToString();
            this._logger.LogWarning("Solana getTokenAccountsByOwner error: {Error}", message);
            return balances;
        }

        if (!doc.RootElement.TryGetProperty("result", out var result)
            || !result.TryGetProperty("value", out var tokenAccounts))
        {
            return balances;
        }

        foreach (var tokenAccount in tokenAccounts.EnumerateArray())
        {
            try
            {
                var account = tokenAccount.GetProperty("account");
                var data = account.GetProperty("data");
                var parsed = data.GetProperty("parsed");
                var info = parsed.GetProperty("info");
                var tokenAmount = info.GetProperty("tokenAmount");

                var amountString = tokenAmount.GetProperty("uiAmountString").GetString();
                // A null mint string becomes "unknown", but a missing mint property throws and is
                // caught below.
                var mint = info.GetProperty("mint").GetString() ?? "unknown";
                var decimals = tokenAmount.GetProperty("decimals").GetInt32();

                // The string amount is parsed into decimal with invariant culture, avoiding a
                // floating-point step. Empty, unparsable, zero or negative amounts are dropped.
                if (!string.IsNullOrEmpty(amountString) && decimal.TryParse(amountString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var amount) && amount > 0)
                {
                    // Solana SPL tokens identified by mint address, not symbol
                    balances.Add(new WalletTokenBalance(mint, mint, amount, decimals, mint));
                }
            }
            catch (Exception ex)
            {
                // A malformed entry is logged and skipped, and the remaining accounts are still
                // read.
                this._logger.LogWarning(ex, "Failed to parse SPL token account entry");
            }
        }

        return balances;
    }
}
