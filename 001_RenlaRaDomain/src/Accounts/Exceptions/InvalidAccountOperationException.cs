/*
 * Exception for account operations the domain refuses, always tagged INVALID_ACCOUNT_OPERATION.
 * The three constructors record progressively more context: the message only, then the account id,
 * then the operation name. Static factories supply fixed wording for common refusals, so callers
 * need not repeat it.
 */
using RenlaRa.Domain.Exceptions;

namespace RenlaRa.Domain.Accounts.Exceptions;

public class InvalidAccountOperationException : DomainException
{
    /// <summary>
    /// Stays at its default value when the message-only constructor is used, so InvalidAccountType
    /// results carry no account id.
    /// </summary>
    public AccountId AccountId { get; }
    /// <summary>
    /// Only the three-argument constructor sets this. AlreadyClosed and
    /// CannotChangeTypeWithTransactions name their operation; CannotModifyClosedAccount leaves it
    /// null.
    /// </summary>
    public string OperationName { get; }

    public InvalidAccountOperationException(string message)
        : base(message, "INVALID_ACCOUNT_OPERATION")
    {
    }

    public InvalidAccountOperationException(AccountId accountId, string message)
        : base(message, "INVALID_ACCOUNT_OPERATION")
    {
        AccountId = accountId;
    }

    public InvalidAccountOperationException(AccountId accountId, string operationName, string message)
        : base(message, "INVALID_ACCOUNT_OPERATION")
    {
        AccountId = accountId;
        OperationName = operationName;
    }

    public static InvalidAccountOperationException CannotModifyClosedAccount(AccountId accountId)
        => new(accountId, "Cannot modify a closed account.");

    public static InvalidAccountOperationException AlreadyClosed(AccountId accountId)
        => new(accountId, "Close", "Account is already closed.");

    public static InvalidAccountOperationException CannotChangeTypeWithTransactions(AccountId accountId)
        => new(accountId, "ChangeType", "Cannot change account type when transactions exist.");

    /// <summary>
    /// expectedCategory goes straight into the text; for example "asset" yields "... is not a valid
    /// asset account type."
    /// </summary>
    public static InvalidAccountOperationException InvalidAccountType(AccountType type, string expectedCategory)
        => new($"Account type '{type}' is not a valid {expectedCategory} account type.");
}
