namespace RenlaRa.Domain.Accounts.TypeData;

/// <summary>
/// Immutable record with init-only properties, so changes go through a with-expression copy;
/// equality compares every property by value. Only IsFdicInsured and FdicCoverageAmount have
/// non-null defaults, so a new instance already claims 250000 coverage unless a caller clears it.
/// </summary>
public record BankingAccountData
{
    /// <summary>Annual Percentage Yield as a decimal fraction (e.g. 0.0475 = 4.75%).</summary>
    public decimal? InterestRate { get; init; }

    /// <summary>Whether deposits are insured by the FDIC (US) or equivalent.</summary>
    public bool IsFdicInsured { get; init; } = true;

    /// <summary>Maximum FDIC coverage amount in the account currency.</summary>
    public decimal? FdicCoverageAmount { get; init; } = 250000m;

    /// <summary>Minimum balance required to earn the stated interest rate.</summary>
    public decimal? MinBalanceRequired { get; init; }

    /// <summary>Monthly maintenance fee charged by the bank.</summary>
    public decimal? MonthlyFee { get; init; }

    /// <summary>Whether the monthly maintenance fee can be waived (e.g. meeting a minimum balance).</summary>
    public bool IsMonthlyFeeWaivable { get; init; }

    /// <summary>Whether the account has linked overdraft protection.</summary>
    public bool HasOverdraftProtection { get; init; }

    /// <summary>Linked account ID for overdraft protection (e.g. a savings account that covers overdraft).</summary>
    public Guid? OverdraftAccountId { get; init; }

    /// <summary>Per-use ATM fee reimbursement amount.</summary>
    public decimal? AtmFeeReimbursement { get; init; }

    /// <summary>Number of free checks or transactions allowed per year.</summary>
    public int? FreeChecksPerYear { get; init; }

    /// <summary>Monthly free withdrawal limit for savings/money market accounts (Reg D compliance).</summary>
    public int? FreeWithdrawalsPerMonth { get; init; }

    /// <summary>Fee charged for each withdrawal beyond the free monthly limit.</summary>
    public decimal? ExcessWithdrawalFee { get; init; }
}
