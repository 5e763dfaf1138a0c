using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Calculators;

/// <summary>
/// Factory for getting the appropriate calculator for an account type.
/// </summary>
public interface IAccountBalanceCalculatorFactory
{
    /// <summary>
    /// Gets the calculator for the specified account type.
    /// </summary>
    /// <param name="accountType">The account type.</param>
    /// <returns>The calculator for that account type, or default for unhandled types.</returns>
    IAccountBalanceCalculator GetCalculator(AccountType accountType);

    /// <summary>
    /// Tries to get a calculator for the specified account type.
    /// </summary>
    /// <param name="accountType">The account type.</param>
    /// <param name="calculator">The calculator if found.</param>
    /// <returns>True if a calculator was found.</returns>
    bool TryGetCalculator(AccountType accountType, out IAccountBalanceCalculator? calculator);

    /// <summary>
    /// Gets all registered calculators.
    /// </summary>
    IEnumerable<IAccountBalanceCalculator> GetAllCalculators();
}
