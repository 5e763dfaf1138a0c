/*
 * Domain exception for attempts to change a closed account. It is always tagged with the
 * ACCOUNT_CLOSED code and keeps the account's id for callers.
 */
using RenlaRa.Domain.Exceptions;

namespace RenlaRa.Domain.Accounts.Exceptions;

public class AccountClosedException : DomainException
{
    public AccountId AccountId { get; }

    public AccountClosedException(AccountId accountId)
        : base($"Account '{accountId}' is closed and cannot be modified.", "ACCOUNT_CLOSED")
    {
        AccountId = accountId;
    }

    /// <summary>
    /// Keeps the same code and id, but the caller supplies the wording instead of the default
    /// message.
    /// </summary>
    public AccountClosedException(AccountId accountId, string message)
        : base(message, "ACCOUNT_CLOSED")
    {
        AccountId = accountId;
    }
}
