using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Import.Parsers.QboTransactionDetail;

/// <summary>
/// Configuration schema for QBO-format Transaction Detail Excel files.
/// Defines column mappings and parsing behaviors for different bank/format variations.
/// </summary>
public record QboTransactionDetailSchema
{
    /// <summary>
    /// Column index (0-based) for account name.
    /// </summary>
    public int AccountNameColumn { get; init; } = 0;

    /// <summary>
    /// Column index (0-based) for transaction date.
    /// </summary>
    public int DateColumn { get; init; } = 1;

    /// <summary>
    /// Column index (0-based) for transaction type.
    /// </summary>
    public int TransactionTypeColumn { get; init; } = 2;

    /// <summary>
    /// Column index (0-based) for check number.
    /// </summary>
    public int CheckNumberColumn { get; init; } = 3;

    /// <summary>
    /// Column index (0-based) for payee/name.
    /// </summary>
    public int PayeeColumn { get; init; } = 4;

    /// <summary>
    /// Column index (0-based) for memo/description.
    /// </summary>
    public int MemoColumn { get; init; } = 5;

    /// <summary>
    /// Column index (0-based) for split/category account.
    /// </summary>
    public int CategoryColumn { get; init; } = 6;

    /// <summary>
    /// Column index (0-based) for amount.
    /// </summary>
    public int AmountColumn { get; init; } = 7;

    /// <summary>
    /// Column index (0-based) for running balance.
    /// </summary>
    public int BalanceColumn { get; init; } = 8;

    /// <summary>
    /// Column index (0-based) for cleared/reconciled status.
    /// </summary>
    public int ClearedColumn { get; init; } = 9;

    /// <summary>
    /// Whether this format has a cleared column.
    /// </summary>
    public bool HasClearedColumn => ClearedColumn >= 0;

    /// <summary>
    /// Header row identifier text (first cell should match this).
    /// </summary>
    public string HeaderIdentifier { get; init; } = "Transaction date";

    /// <summary>
    /// "Total for [account]" row identifier.
    /// </summary>
    public string TotalForPrefix { get; init; } = "Total for ";

    /// <summary>
    /// Final total row marker.
    /// </summary>
    public string FinalTotalMarker { get; init; } = "TOTAL";

    /// <summary>
    /// Date format strings to try when parsing dates.
    /// Ordered by likelihood of match.
    /// </summary>
    public string[] DateFormats { get; init; } = new[]
    {
        "MM/dd/yyyy",   // Standard US format
        "M/d/yyyy",     // US format without leading zeros
        "yyyy-MM-dd",   // ISO format
        "MM-dd-yyyy",   // US with dashes
        "M-d-yyyy",     // US with dashes, no leading zeros
        "dd/MM/yyyy",   // International format
        "d/M/yyyy"      // International without leading zeros
    };

    /// <summary>
    /// Bank account type patterns for classification.
    /// </summary>
    public string[] BankAccountPatterns { get; init; } = new[]
    {
        "Checking", "Savings", "Cash", "Bank", "Money Market", "Petty Cash", "Undeposited Funds"
    };

    /// <summary>
    /// Credit card account type patterns.
    /// </summary>
    public string[] CreditCardPatterns { get; init; } = new[]
    {
        "Credit Card", "Visa", "Mastercard", "Amex", "American Express", "Chase", "Capital One", "Discover"
    };

    /// <summary>
    /// Accounts Receivable type patterns.
    /// </summary>
    public string[] ReceivablePatterns { get; init; } = new[]
    {
        "Accounts Receivable", "A/R", "AR"
    };

    /// <summary>
    /// Accounts Payable type patterns.
    /// </summary>
    public string[] PayablePatterns { get; init; } = new[]
    {
        "Accounts Payable", "A/P", "AP"
    };

    /// <summary>
    /// Loan payable type patterns.
    /// </summary>
    public string[] LoanPatterns { get; init; } = new[]
    {
        "Loan", "Line of Credit", "LOC", "Notes Payable"
    };

    /// <summary>
    /// Transaction type values that indicate deposits (positive amounts).
    /// </summary>
    public string[] DepositTypes { get; init; } = new[]
    {
        "Deposit", "Sales Receipt", "Payment", "Transfer"
    };

    /// <summary>
    /// Transaction type values that indicate withdrawals (negative amounts).
    /// </summary>
    public string[] WithdrawalTypes { get; init; } = new[]
    {
        "Check", "Expense", "Cash Expense", "Bill Payment", "Bill Payment (Check)", "Credit Card Charge", "Transfer"
    };

    /// <summary>
    /// Default schema for standard QBO Transaction Detail exports.
    /// </summary>
    public static QboTransactionDetailSchema Default => new();

    /// <summary>
    /// Dictionary mapping header text patterns to logical column names (case-insensitive).
    /// </summary>
    public static readonly Dictionary<string, string> ColumnHeaderPatterns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Transaction date"] = nameof(DateColumn),
        ["Date"] = nameof(DateColumn),
        ["Transaction type"] = nameof(TransactionTypeColumn),
        ["Type"] = nameof(TransactionTypeColumn),
        ["Num"] = nameof(CheckNumberColumn),
        ["Check No."] = nameof(CheckNumberColumn),
        ["Check #"] = nameof(CheckNumberColumn),
        ["Number"] = nameof(CheckNumberColumn),
        ["Name"] = nameof(PayeeColumn),
        ["Payee"] = nameof(PayeeColumn),
        ["Memo"] = nameof(MemoColumn),
        ["Memo/Description"] = nameof(MemoColumn),
        ["Description"] = nameof(MemoColumn),
        ["Split"] = nameof(CategoryColumn),
        ["Account"] = nameof(CategoryColumn),
        ["Split Account"] = nameof(CategoryColumn),
        ["Amount"] = nameof(AmountColumn),
        ["Balance"] = nameof(BalanceColumn),
        ["Running Balance"] = nameof(BalanceColumn),
        ["Cleared"] = nameof(ClearedColumn),
        ["Clr"] = nameof(ClearedColumn),
        ["Reconciled"] = nameof(ClearedColumn)
    };

    /// <summary>
    /// Converts a column index to its Excel letter representation (A=0, B=1, ..., Z=25, AA=26, etc.).
    /// </summary>
    /// <param name="index">Zero-based column index.</param>
    /// <returns>Excel column letter (e.g., "A", "B", "AA", "AB").</returns>
    public static string GetColumnLetter(int index)
    {
        // Any negative index, the convention for a column the format lacks, maps to a visible
        // placeholder instead of looping or throwing.
        if (index < 0)
            return "?";
        
        // The letters are built from least significant to most, so each new letter is prepended
        // rather than appended.
        var result = "";
        // Excel lettering is bijective base 26 with no zero digit, so the loop runs at least once
        // and index 0 still yields "A".
        while (index >= 0)
        {
            // The remainder picks the last letter, for example 27 % 26 = 1 gives "B" as the final
            // letter of "AB".
            result = (char)('A' + (index % 26)) + result;
            // Subtracting one after dividing shifts to the next digit without a zero letter: 27 /
            // 26 - 1 = 0 gives "A", so 27 becomes "AB". For 25, 25 / 26 - 1 = -1 ends the loop
            // with just "Z", and 26 gives "AA".
            index = index / 26 - 1;
        }
        // Any index of zero or more always yields at least one letter.
        return result;
    }
}
