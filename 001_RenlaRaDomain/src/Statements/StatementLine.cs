/*
 * Defines a GUID-backed identifier and the StatementLine child entity, which holds one parsed row
 * of a Statement. Create checks its inputs, then calls the private constructor, which assigns a
 * new random Id. Every property has a private setter and no method changes them, so a line stays
 * as created.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Statements;

/// <summary>
/// Strongly typed ID for StatementLine.
/// </summary>
public record StatementLineId : GuidStronglyTypedId
{
    public StatementLineId(Guid value) : base(value) { }
    public static StatementLineId New() => new(Guid.NewGuid());
    public static StatementLineId From(Guid id) => new(id);
    public static StatementLineId Empty => new(Guid.Empty);
}

/// <summary>
/// Child entity of Statement representing a single parsed line.
/// </summary>
public class StatementLine : Entity<StatementLineId>
{
    public StatementId StatementId { get; private set; }
    public int LineNumber { get; private set; }
    public DateOnly Date { get; private set; }
    public string Description { get; private set; } = string.Empty;
    public decimal Amount { get; private set; }
    public string TransactionType { get; private set; } = string.Empty;
    public string? RawLine { get; private set; }
    public bool IsInstallment { get; private set; }

    /// <summary>
    /// Leaves every property at its default for EF Core to fill when loading.
    /// </summary>
    private StatementLine() { } // For EF Core

    private StatementLine(
        StatementId statementId,
        int lineNumber,
        DateOnly date,
        string description,
        decimal amount,
        string transactionType,
        string? rawLine,
        bool isInstallment = false)
    {
        // Each call gets a fresh Id, so two lines with identical data are still distinct entities.
        Id = StatementLineId.New();
        StatementId = statementId;
        LineNumber = lineNumber;
        Date = date;
        Description = description;
        Amount = amount;
        TransactionType = transactionType;
        RawLine = rawLine;
        IsInstallment = isInstallment;
    }

    /// <summary>
    /// Factory method.
    /// </summary>
    public static StatementLine Create(
        StatementId statementId,
        int lineNumber,
        DateOnly date,
        string description,
        decimal amount,
        string transactionType,
        string? rawLine = null,
        bool isInstallment = false)
    {
        // TransactionType and RawLine are not checked, so an empty type or null raw line is
        // accepted.
        Guard.NotNull(statementId);
        Guard.NotNullOrWhiteSpace(description);
        // Zero is allowed, so numbering may start at 0; -1 fails.
        Guard.Require(lineNumber >= 0, "Line number cannot be negative.");
        
        return new StatementLine(
            statementId,
            lineNumber,
            date,
            description,
            amount,
            transactionType,
            rawLine,
            isInstallment);
    }
}
