/*
 * Two account exceptions: a not-found error built on the generic entity-not-found base, and a
 * duplicate-name error that keeps the clashing name under the DUPLICATE_ACCOUNT_NAME code.
 */
using RenlaRa.Domain.Exceptions;

namespace RenlaRa.Domain.Accounts.Exceptions;

public class AccountNotFoundException : EntityNotFoundException
{
    /// <summary>
    /// Passes the fixed label "Account" and the id to the base type.
    /// </summary>
    public AccountNotFoundException(AccountId accountId)
        : base("Account", accountId)
    {
    }
}

public class DuplicateAccountNameException : DomainException
{
    public string AccountName { get; }

    public DuplicateAccountNameException(string accountName)
        : base($"An account with the name '{accountName}' already exists.", "DUPLICATE_ACCOUNT_NAME")
    {
        AccountName = accountName;
    }
}
