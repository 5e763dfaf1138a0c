using RenlaRa.Domain.Common;
using System;

namespace RenlaRa.Domain.Reconciliation.ValueObjects;

/// <summary>
/// Value object representing the result of comparing a statement transaction with a register transaction
/// </summary>
public sealed record TransactionMatchResult : ValueObject
{
    /// <summary>
    /// Gets the statement transaction index the match is for
    /// </summary>
    public int StatementIndex { get; init; }
    
    /// <summary>
    /// Gets the register transaction ID that matched
    /// </summary>
    public Guid RegisterTransactionId { get; init; }
    
    /// <summary>
    /// Gets the matching score
    /// </summary>
    public TransactionMatchScore Score { get; init; } = TransactionMatchScore.Zero;
    
    /// <summary>
    /// Gets the statement amount
    /// </summary>
    public decimal StatementAmount { get; init; }
    
    /// <summary>
    /// Gets the register amount
    /// </summary>
    public decimal RegisterAmount { get; init; }
    
    /// <summary>
    /// Gets the statement date
    /// </summary>
    public DateTime StatementDate { get; init; }
    
    /// <summary>
    /// Gets the register date
    /// </summary>
    public DateTime RegisterDate { get; init; }
    
    /// <summary>
    /// Gets whether this is considered a high confidence match
    /// </summary>
    public bool IsHighConfidence => Score.IsHighConfidence;
    
    /// <summary>
    /// Gets the difference between amounts (absolute)
    /// </summary>
    public decimal AmountDifference => Math.Abs(StatementAmount - RegisterAmount);
    
    /// <summary>
    /// Gets the difference between dates in days (absolute)
    /// </summary>
    public int DateDifferenceInDays => Math.Abs((StatementDate - RegisterDate).Days);

    /// <summary>
    /// Creates a new TransactionMatchResult
    /// </summary>
    public static TransactionMatchResult Create(
        int statementIndex,
        Guid registerTransactionId,
        TransactionMatchScore score,
        decimal statementAmount,
        decimal registerAmount,
        DateTime statementDate,
        DateTime registerDate)
    {
        // A negative index cannot address a statement line; zero is valid as the first line.
        Guard.Against(statementIndex < 0, "Statement index cannot be negative");
        // Guid.Empty is rejected so every result refers to a real register transaction id.
        Guard.Require(registerTransactionId != Guid.Empty, "Register transaction ID cannot be empty");

        // Score is not checked here; a null argument replaces the Zero default.
        return new TransactionMatchResult
        {
            StatementIndex = statementIndex,
            RegisterTransactionId = registerTransactionId,
            Score = score,
            StatementAmount = statementAmount,
            RegisterAmount = registerAmount,
            StatementDate = statementDate,
            RegisterDate = registerDate
        };
    }
}
