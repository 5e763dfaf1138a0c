/*
 * Picks the balance calculator for an account type from every injected IAccountBalanceCalculator.
 * Each lookup filters the sequence by CanHandle, orders the matches by ascending Priority and
 * takes the first, so the lowest Priority value wins. GetCalculator throws when nothing matches,
 * while TryGetCalculator returns false instead.
 */
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Calculators;

/// <summary>
/// Factory for retrieving account balance calculators by account type.
/// </summary>
public class AccountBalanceCalculatorFactory : IAccountBalanceCalculatorFactory
{
    /// <summary>
    /// The sequence is enumerated afresh on each lookup, so CanHandle runs for every calculator on
    /// every call.
    /// </summary>
    private readonly IEnumerable<IAccountBalanceCalculator> _calculators;

    /// <summary>
    /// Creates a new instance of the AccountBalanceCalculatorFactory.
    /// </summary>
    /// <param name="calculators">All registered calculator implementations from DI.</param>
    public AccountBalanceCalculatorFactory(IEnumerable<IAccountBalanceCalculator> calculators)
    {
        _calculators = calculators ?? throw new ArgumentNullException(nameof(calculators));
    }

    /// <inheritdoc/>
    public IAccountBalanceCalculator GetCalculator(AccountType accountType)
    {
        // Example: if two calculators handle the type with Priority 10 and 0, the one with 0 is
        // returned. OrderBy is stable, so calculators with equal priorities keep their enumeration
        // order.
        var calculator = _calculators
            .Where(c => c.CanHandle(accountType))
            .OrderBy(c => c.Priority)
            .FirstOrDefault();

        if (calculator == null)
        {
            throw new InvalidOperationException(
                $"No balance calculator registered for account type '{accountType}'. " +
                $"Ensure all calculator implementations are registered in the DI container.");
        }

        return calculator;
    }

    /// <inheritdoc/>
    public bool TryGetCalculator(AccountType accountType, out IAccountBalanceCalculator? calculator)
    {
        calculator = _calculators
            .Where(c => c.CanHandle(accountType))
            .OrderBy(c => c.Priority)
            .FirstOrDefault();

        return calculator != null;
    }

    /// <inheritdoc/>
    public IEnumerable<IAccountBalanceCalculator> GetAllCalculators()
    {
        return _calculators;
    }
}
