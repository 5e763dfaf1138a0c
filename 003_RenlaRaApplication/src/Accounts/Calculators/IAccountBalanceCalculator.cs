using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Accounts.Calculators;

/// <summary>
/// Strategy interface for calculating account balances based on account type.
/// Implements the Strategy Pattern from GoF.
/// </summary>
public interface IAccountBalanceCalculator
{
    /// <summary>
    /// Returns true if this calculator can handle the specified account type.
    /// </summary>
    /// <param name="accountType">The account type to check.</param>
    /// <returns>True if this calculator handles this account type.</returns>
    bool CanHandle(AccountType accountType);

    /// <summary>
    /// Calculates the current balance for an account.
    /// </summary>
    /// <param name="accountId">The account ID to calculate balance for.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The calculated current balance.</returns>
    Task<Money> CalculateBalanceAsync(AccountId accountId, CancellationToken ct = default);

    /// <summary>
    /// Calculates the balance as of a specific date.
    /// </summary>
    /// <param name="accountId">The account ID to calculate balance for.</param>
    /// <param name="asOfDate">The date to calculate balance as of.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The calculated balance as of the specified date.</returns>
    Task<Money> CalculateBalanceAsOfDateAsync(AccountId accountId, DateOnly asOfDate, CancellationToken ct = default);

    /// <summary>
    /// Gets detailed calculation breakdown for an account.
    /// </summary>
    /// <param name="accountId">The account ID to get details for.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Detailed calculation result.</returns>
    Task<BalanceCalculationResult> GetCalculationDetailAsync(AccountId accountId, CancellationToken ct = default);

    /// <summary>
    /// Priority for this calculator when multiple can handle a type.
    /// Higher values have higher priority.
    /// </summary>
    int Priority => 100;
}
