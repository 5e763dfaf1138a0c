using RenlaRa.Application.Banking.Records;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Interfaces;

/// <summary>
/// Extended interface for adapters that support investment account features.
/// Implemented by SimpleFinAdapter and other investment-capable providers.
/// </summary>
public interface IInvestmentDataAdapter
{
    /// <summary>
    /// Whether this provider supports investment data
    /// </summary>
    bool SupportsInvestments { get; }

    /// <summary>
    /// Get current holdings (positions) for investment accounts
    /// </summary>
    Task<InvestmentSyncResult> GetInvestmentHoldingsAsync(
        string accessToken,
        CancellationToken ct = default);

    /// <summary>
    /// Get investment transactions (buys, sells, dividends)
    /// </summary>
    Task<IReadOnlyList<ExternalInvestmentTransaction>> GetInvestmentTransactionsAsync(
        string accessToken,
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken ct = default);

    /// <summary>
    /// Get both holdings and transactions in one call (if provider supports it)
    /// </summary>
    Task<InvestmentSyncResult> GetFullInvestmentDataAsync(
        string accessToken,
        DateOnly transactionStartDate,
        DateOnly transactionEndDate,
        CancellationToken ct = default);
}
