/*
 * Holds an immutable running tally of a reconciliation: the opening balance, the cleared deposit
 * and withdrawal totals with their counts, and the statement ending balance. Create starts both
 * totals at zero in the opening balance's currency. Each With method returns a new instance with
 * one total and its count changed, so older snapshots stay valid. ClearedBalance and Difference
 * are computed on every read. For example, opening 100 with deposits 50 and withdrawals 30 gives a
 * cleared balance of 120; against a statement of 125 the difference is 5, so IsBalanced is false
 * until the difference is exactly 0.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Reconciliation.ValueObjects;

/// <summary>
/// Tracks the running balance during a reconciliation session.
/// </summary>
public sealed record ReconciliationBalance : ValueObject
{
    public Money OpeningBalance { get; }
    public Money ClearedDeposits { get; }
    public Money ClearedWithdrawals { get; }
    public Money StatementEndingBalance { get; }
    public int DepositCount { get; }
    public int WithdrawalCount { get; }

    /// <summary>
    /// Private, so instances come only from Create and the With methods, which always pass all six
    /// values.
    /// </summary>
    private ReconciliationBalance(
        Money openingBalance,
        Money clearedDeposits,
        Money clearedWithdrawals,
        Money statementEndingBalance,
        int depositCount,
        int withdrawalCount)
    {
        OpeningBalance = openingBalance;
        ClearedDeposits = clearedDeposits;
        ClearedWithdrawals = clearedWithdrawals;
        StatementEndingBalance = statementEndingBalance;
        DepositCount = depositCount;
        WithdrawalCount = withdrawalCount;
    }

    public static ReconciliationBalance Create(
        Money openingBalance,
        Money statementEndingBalance)
    {
        Guard.NotNull(openingBalance);
        Guard.NotNull(statementEndingBalance);

        // Both zero totals take the opening balance's currency, so the Add and Subtract calls that
        // follow work in that same currency.
        return new ReconciliationBalance(
            openingBalance,
            Money.Zero(openingBalance.Currency),
            Money.Zero(openingBalance.Currency),
            statementEndingBalance,
            0,
            0);
    }

    /// <summary>
    /// Calculated cleared balance = Opening + ClearedDeposits - ClearedWithdrawals.
    /// </summary>
    public Money ClearedBalance =>
        OpeningBalance.Add(ClearedDeposits).Subtract(ClearedWithdrawals);

    /// <summary>
    /// The difference between cleared balance and statement ending balance.
    /// Zero means balanced.
    /// </summary>
    public Money Difference => StatementEndingBalance.Subtract(ClearedBalance);

    /// <summary>
    /// Whether the reconciliation is balanced (difference is zero).
    /// </summary>
    public bool IsBalanced => Difference.Amount == 0m;

    /// <summary>
    /// Total number of cleared transactions.
    /// </summary>
    public int TotalClearedCount => DepositCount + WithdrawalCount;

    /// <summary>
    /// Adds the amount to the deposit total and increments DepositCount; the current instance is
    /// left untouched.
    /// </summary>
    public ReconciliationBalance WithClearedDeposit(Money amount)
    {
        Guard.NotNull(amount);
        return new ReconciliationBalance(
            OpeningBalance,
            ClearedDeposits.Add(amount),
            ClearedWithdrawals,
            StatementEndingBalance,
            DepositCount + 1,
            WithdrawalCount);
    }

    /// <summary>
    /// Mirrors WithClearedDeposit for withdrawals: it adds the amount to the withdrawal total and
    /// increments WithdrawalCount.
    /// </summary>
    public ReconciliationBalance WithClearedWithdrawal(Money amount)
    {
        Guard.NotNull(amount);
        return new ReconciliationBalance(
            OpeningBalance,
            ClearedDeposits,
            ClearedWithdrawals.Add(amount),
            StatementEndingBalance,
            DepositCount,
            WithdrawalCount + 1);
    }

    public ReconciliationBalance WithUnclearedDeposit(Money amount)
    {
        Guard.NotNull(amount);
        // Subtracts first and then checks for a negative result. For example, 50 of cleared
        // deposits minus 70 gives -20 and throws, and no new instance is created.
        var newDeposits = ClearedDeposits.Subtract(amount);
        if (newDeposits.Amount < 0)
            throw new InvalidOperationException("Cannot unclear more deposits than have been cleared.");
        // The count always drops by one whatever the amount, and Math.Max keeps it at zero or
        // above.
        return new ReconciliationBalance(
            OpeningBalance,
            newDeposits,
            ClearedWithdrawals,
            StatementEndingBalance,
            Math.Max(0, DepositCount - 1),
            WithdrawalCount);
    }

    public ReconciliationBalance WithUnclearedWithdrawal(Money amount)
    {
        Guard.NotNull(amount);
        // Same check as for deposits: with 30 of cleared withdrawals, unclearing 40 gives -10 and
        // throws.
        var newWithdrawals = ClearedWithdrawals.Subtract(amount);
        if (newWithdrawals.Amount < 0)
            throw new InvalidOperationException("Cannot unclear more withdrawals than have been cleared.");
        // The withdrawal count drops by one, held at zero or above by Math.Max, while the deposit
        // figures pass through unchanged.
        return new ReconciliationBalance(
            OpeningBalance,
            ClearedDeposits,
            newWithdrawals,
            StatementEndingBalance,
            DepositCount,
            Math.Max(0, WithdrawalCount - 1));
    }
}
