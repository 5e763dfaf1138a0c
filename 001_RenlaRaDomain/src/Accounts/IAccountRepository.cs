using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Accounts;

/// <summary>
/// Repository interface for Account aggregate
/// </summary>
public interface IAccountRepository : IRepository<Account, AccountId>
{
    /// <summary>
    /// Gets accounts that are active
    /// </summary>
    Task<IEnumerable<Account>> GetActiveAccountsAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets accounts by type
    /// </summary>
    Task<IEnumerable<Account>> GetByTypeAsync(AccountType type, CancellationToken ct = default);

    /// <summary>
    /// Gets accounts by usage type (Personal, Business, or Both)
    /// </summary>
    Task<IEnumerable<Account>> GetByUsageTypeAsync(UsageType usageType, CancellationToken ct = default);

    /// <summary>
    /// Gets an account by name (case-insensitive)
    /// </summary>
    Task<Account?> GetByNameAsync(string name, CancellationToken ct = default);

    /// <summary>
    /// Gets total balance across accounts by financial class
    /// </summary>
    Task<Money> GetTotalBalanceAsync(FinancialClass financialClass, Currency currency, CancellationToken ct = default);

    /// <summary>
    /// Gets accounts linked to a specific bank connection
    /// </summary>
    Task<IEnumerable<Account>> GetByBankConnectionAsync(BankConnectionId connectionId, CancellationToken ct = default);

    /// <summary>
    /// Gets accounts in a specific group
    /// </summary>
    Task<IEnumerable<Account>> GetByGroupAsync(AccountGroupId groupId, CancellationToken ct = default);

    /// <summary>
    /// Gets accounts assigned to a specific business
    /// </summary>
    Task<IEnumerable<Account>> GetByBusinessAsync(BusinessId businessId, CancellationToken ct = default);

    /// <summary>
    /// Checks if an account with the given name exists
    /// </summary>
    Task<bool> NameExistsAsync(string name, AccountId? excludeId = null, CancellationToken ct = default);
}
