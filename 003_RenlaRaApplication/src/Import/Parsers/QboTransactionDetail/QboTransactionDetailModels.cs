/*
 * Holds the parsed shape of a transaction detail report: each row record is one transaction, and a
 * section groups the rows of one account. The section derives its count, totals, final balance and
 * date range from Transactions on every read, with nothing cached.
 */
namespace RenlaRa.Application.Import.Parsers.QboTransactionDetail;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Represents a single transaction row from a QuickBooks Online Transaction Detail report.
/// All transactions in this report type are associated with a single account.
/// </summary>
public record QboTransactionDetailRow
{
    public required string AccountName { get; init; }

    public required DateOnly Date { get; init; }

    public string? TransactionType { get; init; }

    public string? CheckNumber { get; init; }

    public string? Payee { get; init; }

    public string? Memo { get; init; }

    public string? Category { get; init; }

    /// <summary>
    /// The sign decides the direction: -25.00 is a withdrawal with AbsoluteAmount 25.00, and zero
    /// is neither a deposit nor a withdrawal.
    /// </summary>
    public decimal Amount { get; init; }

    public decimal? RunningBalance { get; init; }

    public string? ClearedStatus { get; init; }

    public int RowNumber { get; init; }

    // Computed properties
    public bool IsDeposit => this.Amount > 0;

    public bool IsWithdrawal => this.Amount < 0;

    /// <summary>
    /// A null ClearedStatus gives false, and case is ignored, so "reconciled" also matches.
    /// </summary>
    public bool IsReconciled => this.ClearedStatus?.Equals("Reconciled", StringComparison.OrdinalIgnoreCase) == true;

    public bool IsCleared => this.ClearedStatus?.Equals("Cleared", StringComparison.OrdinalIgnoreCase) == true;

    public decimal AbsoluteAmount => Math.Abs(this.Amount);

    /// <summary>
    /// Factory method for convenient row creation
    /// </summary>
    public static QboTransactionDetailRow Create(
        string accountName,
        DateOnly date,
        int rowNumber,
        string? transactionType = null,
        string? checkNumber = null,
        string? payee = null,
        string? memo = null,
        string? category = null,
        decimal amount = 0,
        decimal? runningBalance = null,
        string? clearedStatus = null) =>
        new()
        {
            AccountName = accountName,
            Date = date,
            RowNumber = rowNumber,
            TransactionType = transactionType,
            CheckNumber = checkNumber,
            Payee = payee,
            Memo = memo,
            Category = category,
            Amount = amount,
            RunningBalance = runningBalance,
            ClearedStatus = clearedStatus,
        };
}

/// <summary>
/// Represents a section in the Transaction Detail report,
/// holding the transactions of a single account.
/// </summary>
public record QboTransactionDetailSection
{
    public required string AccountName { get; init; }

    public required IReadOnlyList<QboTransactionDetailRow> Transactions { get; init; }

    /// <summary>
    /// Takes the balance of the last row in list order, not the row with the latest date; null when
    /// the list is empty or that row has no balance.
    /// </summary>
    public decimal? FinalBalance => this.Transactions.LastOrDefault()?.RunningBalance;

    /// <summary>
    /// Set by the creator rather than computed from Transactions.
    /// </summary>
    public decimal? SectionTotal { get; init; }

    // Computed summary properties
    public int TransactionCount => this.Transactions.Count;

    public decimal TotalDeposits => this.Transactions.Where(t => t.IsDeposit).Sum(t => t.Amount);

    /// <summary>
    /// Withdrawals of -10 and -5 sum to -15 and are reported as 15.
    /// </summary>
    public decimal TotalWithdrawals => Math.Abs(this.Transactions.Where(t => t.IsWithdrawal).Sum(t => t.Amount));

    /// <summary>
    /// Returns null for an empty list, because MinBy on reference-type elements yields null instead
    /// of throwing.
    /// </summary>
    public DateOnly? FirstDate => this.Transactions.MinBy(t => t.Date)?.Date;

    public DateOnly? LastDate => this.Transactions.MaxBy(t => t.Date)?.Date;
}
