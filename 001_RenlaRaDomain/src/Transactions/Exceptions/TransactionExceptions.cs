/*
 * Defines the domain exceptions raised by transaction rules, each passing a message and a fixed
 * error code string to its base class. Most of them also carry the id of the transaction involved.
 * InvalidTransactionOperationException and TransactionSplitException offer static factories that
 * build ready-worded instances for common failures. Most InvalidTransactionOperationException
 * factories also record an operation name. TransactionNotFoundException derives from
 * EntityNotFoundException instead of DomainException.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Exceptions;

namespace RenlaRa.Domain.Transactions.Exceptions;

/// <summary>
/// Exception thrown when attempting to modify a reconciled transaction.
/// </summary>
public class TransactionReconciledException : DomainException
{
    /// <summary>
    /// Exposes the id separately from the message, because only the default constructor's wording
    /// embeds it.
    /// </summary>
    public TransactionId TransactionId { get; }

    public TransactionReconciledException(TransactionId transactionId)
        : base($"Transaction '{transactionId}' is reconciled and cannot be modified.", "TRANSACTION_RECONCILED")
    {
        TransactionId = transactionId;
    }

    /// <summary>
    /// Takes a caller-supplied message but keeps the same TRANSACTION_RECONCILED code, so handling
    /// by code matches the default constructor.
    /// </summary>
    public TransactionReconciledException(TransactionId transactionId, string message)
        : base(message, "TRANSACTION_RECONCILED")
    {
        TransactionId = transactionId;
    }
}

/// <summary>
/// Exception thrown when a transaction operation is not valid in its current state.
/// </summary>
public class InvalidTransactionOperationException : DomainException
{
    /// <summary>
    /// Nullable because the message-only constructor leaves both this and OperationName unset.
    /// </summary>
    public TransactionId? TransactionId { get; }
    public string? OperationName { get; }

    public InvalidTransactionOperationException(string message)
        : base(message, "INVALID_TRANSACTION_OPERATION")
    {
    }

    public InvalidTransactionOperationException(TransactionId transactionId, string message)
        : base(message, "INVALID_TRANSACTION_OPERATION")
    {
        TransactionId = transactionId;
    }

    public InvalidTransactionOperationException(TransactionId transactionId, string operationName, string message)
        : base(message, "INVALID_TRANSACTION_OPERATION")
    {
        TransactionId = transactionId;
        OperationName = operationName;
    }

    /// <summary>
    /// Uses the two-argument constructor, so OperationName stays null here. The code is
    /// INVALID_TRANSACTION_OPERATION, not the TRANSACTION_RECONCILED code of
    /// TransactionReconciledException.
    /// </summary>
    public static InvalidTransactionOperationException CannotModifyReconciled(TransactionId transactionId)
        => new(transactionId, "Cannot modify a reconciled transaction.");

    public static InvalidTransactionOperationException AlreadySplit(TransactionId transactionId)
        => new(transactionId, "Split", "Transaction is already a split transaction.");

    /// <summary>
    /// Shares the Split operation name with AlreadySplit, so only the message tells the two apart.
    /// </summary>
    public static InvalidTransactionOperationException InvalidSplitSum(TransactionId transactionId)
        => new(transactionId, "Split", "Splits must sum to the transaction amount.");

    public static InvalidTransactionOperationException CannotCategorizeSplitTransaction(TransactionId transactionId)
        => new(transactionId, "Categorize", "Cannot categorize a split transaction. Categorize splits individually.");
}

/// <summary>
/// Exception thrown when a transaction is not found.
/// </summary>
public class TransactionNotFoundException : EntityNotFoundException
{
    /// <summary>
    /// Passes the literal entity name "Transaction" and the id to the base class.
    /// </summary>
    public TransactionNotFoundException(TransactionId transactionId)
        : base("Transaction", transactionId)
    {
    }
}

/// <summary>
/// Exception thrown when a duplicate transaction is detected.
/// </summary>
public class DuplicateTransactionException : DomainException
{
    /// <summary>
    /// Holds the id of the similar transaction that already exists, as the default message states.
    /// </summary>
    public TransactionId ExistingTransactionId { get; }

    public DuplicateTransactionException(TransactionId existingTransactionId)
        : base($"A similar transaction already exists with ID '{existingTransactionId}'.", "DUPLICATE_TRANSACTION")
    {
        ExistingTransactionId = existingTransactionId;
    }

    public DuplicateTransactionException(TransactionId existingTransactionId, string message)
        : base(message, "DUPLICATE_TRANSACTION")
    {
        ExistingTransactionId = existingTransactionId;
    }
}

/// <summary>
/// Exception thrown when split amounts don't match the transaction amount.
/// </summary>
public class TransactionSplitException : DomainException
{
    public TransactionId TransactionId { get; }

    public TransactionSplitException(TransactionId transactionId, string message)
        : base(message, "TRANSACTION_SPLIT_ERROR")
    {
        TransactionId = transactionId;
    }

    /// <summary>
    /// The message puts actual before expected. For example, expected 100.00 and actual 99.50 gives
    /// "Split amounts (99.50) do not sum to transaction amount (100.00)." The decimals are
    /// formatted with the current culture.
    /// </summary>
    public static TransactionSplitException SumMismatch(TransactionId transactionId, decimal expected, decimal actual)
        => new(transactionId, $"Split amounts ({actual}) do not sum to transaction amount ({expected}).");

    /// <summary>
    /// The message states a minimum of two splits, but this factory checks no count itself.
    /// </summary>
    public static TransactionSplitException TooFewSplits(TransactionId transactionId)
        => new(transactionId, "Split transactions must have at least 2 splits.");
}
