using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Account information extracted from a QBO migration file.
/// These accounts represent balance sheet positions (Assets, Liabilities, Equity).
/// </summary>
public record QboAccountInfo
{
    /// <summary>
    /// Account name as it appears in QBO (e.g., "Checking Account")
    /// </summary>
    public required string QboAccountName { get; init; }

    /// <summary>
    /// Inferred account category based on the name prefix
    /// </summary>
    public required QboAccountCategory InferredCategory { get; init; }

    /// <summary>
    /// Suggested account type in RenlaRa
    /// </summary>
    public AccountType SuggestedAccountType { get; init; }

    /// <summary>
    /// Number of transactions for this account
    /// </summary>
    public int TransactionCount { get; init; }

    /// <summary>
    /// Sum of debit amounts
    /// </summary>
    public decimal TotalDebits { get; init; }

    /// <summary>
    /// Sum of credit amounts
    /// </summary>
    public decimal TotalCredits { get; init; }

    /// <summary>
    /// Calculated balance (TotalDebits - TotalCredits)
    /// </summary>
    public decimal CalculatedBalance => TotalDebits - TotalCredits;

    /// <summary>
    /// Balance with sign convention correction for RenlaRa.
    /// Credit card and loan accounts: sign inverted (positive = amount owed)
    /// All other accounts: TotalDebits - TotalCredits
    /// </summary>
    public decimal SignCorrectedBalance
    {
        get
        {
            // Recomputed here instead of reading CalculatedBalance, so both properties must stay
            // in step if the raw formula changes.
            var rawBalance = TotalDebits - TotalCredits;
            // Only CreditCard and Loan flip the sign; every other category, including other
            // liability or equity kinds, keeps debits minus credits. Debits 100 and credits 400 on
            // a loan give 300 owed.
            return InferredCategory is QboAccountCategory.CreditCard or QboAccountCategory.Loan
                ? -rawBalance
                : rawBalance;
        }
    }

    /// <summary>
    /// First transaction date for this account
    /// </summary>
    public DateOnly? FirstTransactionDate { get; init; }

    /// <summary>
    /// Last transaction date for this account
    /// </summary>
    public DateOnly? LastTransactionDate { get; init; }

    /// <summary>
    /// Whether this is marked as the primary checking account
    /// </summary>
    public bool IsPrimaryAccount { get; init; }

    /// <summary>
    /// Whether this account appears in the Account (column 3) field of the .1SForm files
    /// </summary>
    public bool AppearsInAccountColumn { get; init; }

    /// <summary>
    /// Whether this account appears in the Distribution (column 9) field of the .1SForm files
    /// </summary>
    public bool AppearsInDistributionColumn { get; init; }

    /// <summary>
    /// Number of times this account appears in the Account (column 3) field
    /// </summary>
    public int TransactionsInAccountColumn { get; init; }

    /// <summary>
    /// Number of times this account appears in the Distribution (column 9) field
    /// </summary>
    public int TransactionsInDistributionColumn { get; init; }

    /// <summary>
    /// Whether this account can be safely skipped during import.
    /// </summary>
    public bool CanSkip { get; init; }

    /// <summary>
    /// Reason this account can be skipped (if CanSkip is true)
    /// </summary>
    public string? SkipReason { get; init; }

    /// <summary>
    /// Exported balance from the _Account_Balances.csv manifest file (if available).
    /// This is the total of all transactions in this account at the time of export,
    /// independent of what we find when parsing the transaction files.
    /// </summary>
    public decimal? ExportedBalance { get; init; }

    /// <summary>
    /// Whether the calculated sign-corrected balance matches the exported balance from manifest.
    /// True if they match within 0.01 tolerance, or if no exported balance is available.
    /// </summary>
    public bool BalanceMatches
    {
        get
        {
            // A missing manifest entry counts as a match, so BalanceMatches alone cannot tell a
            // verified account from an unchecked one; BalanceDifference returns null in that case
            // and separates the two.
            if (ExportedBalance is null)
            {
                return true; // No manifest to compare against
            }

            // Compares against SignCorrectedBalance, not CalculatedBalance, so the manifest is
            // assumed to use the same sign convention for card and loan accounts. A card with
            // debits 200 and credits 500 gives -300 raw, 300 corrected; an exported 300 matches.
            var difference = Math.Abs(SignCorrectedBalance - ExportedBalance.Value);
            // Strictly less than one cent: a difference of exactly 0.01 counts as a mismatch,
            // while 0.009 matches. The absolute value makes the check symmetric, so being over or
            // under the export is treated alike.
            return difference < 0.01m;
        }
    }

    /// <summary>
    /// Difference between calculated balance and exported balance (if available)
    /// </summary>
    public decimal? BalanceDifference => ExportedBalance is null
        ? null
        : SignCorrectedBalance - ExportedBalance.Value;
}
