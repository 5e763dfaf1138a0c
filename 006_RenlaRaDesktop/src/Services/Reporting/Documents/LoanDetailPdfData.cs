/*
 * Plain init-only data carriers for a loan detail PDF. One root object holds header, terms,
 * payment, HELOC and payoff-status values, plus three lists of row items: escrow periods, yearly
 * summaries and individual payments. Nothing here computes totals. Every figure is supplied by
 * whoever builds the object, and the only logic is the two account-type checks. Lists default to
 * empty, so a consumer can iterate them without null checks.
 */
namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class LoanDetailPdfData
{
    // Header
    public string Title { get; init; } = "Loan Detail";
    public string LenderName { get; init; } = string.Empty;

    // Terms section
    public string LoanNumber { get; init; } = string.Empty;
    public string PropertyAddress { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, so a purchase price or down payment that was never supplied stays null and is
    /// distinct from an amount of zero.
    /// </summary>
    public decimal? PurchasePrice { get; init; }
    public decimal? DownPayment { get; init; }
    public decimal ClosingCostsFinanced { get; init; }
    public decimal OriginalAmount { get; init; }
    public decimal CurrentBalance { get; init; }
    public decimal Equity { get; init; }
    public decimal InterestRate { get; init; }
    public string InterestType { get; init; } = "Fixed";
    public string TermDisplay { get; init; } = string.Empty;
    public DateOnly? LoanStartDate { get; init; }
    public DateOnly? MaturityDate { get; init; }

    // Monthly Payment section
    public decimal PaymentAmount { get; init; }
    public string PaymentFrequency { get; init; } = "Monthly";
    public decimal TotalMonthlyPayment { get; init; }
    public decimal? EscrowAmount { get; init; }
    public decimal? PmiAmount { get; init; }
    /// <summary>
    /// Set independently of PmiAmount; nothing in this class derives one from the other.
    /// </summary>
    public bool HasPmi { get; init; }

    // Account type (e.g. Mortgage, HELOC)
    public string AccountType { get; init; } = "Mortgage";
    /// <summary>
    /// Case-insensitive compare, so "mortgage" and "MORTGAGE" both yield true; any other
    /// AccountType value makes both IsMortgage and IsHeloc false.
    /// </summary>
    public bool IsMortgage => string.Equals(AccountType, "Mortgage", StringComparison.OrdinalIgnoreCase);
    public bool IsHeloc => string.Equals(AccountType, "HELOC", StringComparison.OrdinalIgnoreCase);

    // HELOC — Line of Credit
    public decimal? CreditLimit { get; init; }
    public DateOnly? DrawPeriodEndDate { get; init; }

    // Interest Rate History
    public List<EscrowPeriodPdfItem> EscrowHistory { get; init; } = [];

    // Annual Summary
    public List<AnnualSummaryPdfItem> AnnualSummary { get; init; } = [];

    // Payment History
    public List<PaymentHistoryPdfItem> PaymentHistory { get; init; } = [];

    // Loan Status
    public decimal TotalPrincipalPaid { get; init; }
    public decimal TotalInterestPaid { get; init; }
    public decimal TotalEscrowPaid { get; init; }
    public decimal TotalPaid { get; init; }
    public decimal TotalInterestEstimated { get; init; }
    public int RemainingPayments { get; init; }
    public decimal PayoffProgress { get; init; }
}

/// <summary>
/// One row per escrow period, keyed by the date on which its rate, monthly escrow and optional term
/// take effect.
/// </summary>
public class EscrowPeriodPdfItem
{
    public DateOnly EffectiveDate { get; init; }
    public decimal InterestRate { get; init; }
    public decimal MonthlyEscrow { get; init; }
    public int? TermMonths { get; init; }
    /// <summary>Remaining principal balance as of the effective date.</summary>
    public decimal? Balance { get; init; }
}

/// <summary>
/// One row per calendar year; its totals are supplied as given, not summed here from
/// PaymentHistory.
/// </summary>
public class AnnualSummaryPdfItem
{
    public int Year { get; init; }
    public int PaymentCount { get; init; }
    public decimal TotalInterestPaid { get; init; }
    public decimal TotalPrincipalPaid { get; init; }
    public decimal TotalEscrowPaid { get; init; }
    public decimal TotalPayments { get; init; }
    public decimal EndingBalance { get; init; }
}

/// <summary>
/// One row per payment; the three portions and RunningBalance are carried as supplied, with no
/// check that the portions add up to TotalAmount.
/// </summary>
public class PaymentHistoryPdfItem
{
    public DateOnly Date { get; init; }
    public string Description { get; init; } = string.Empty;
    public decimal TotalAmount { get; init; }
    public decimal PrincipalPortion { get; init; }
    public decimal InterestPortion { get; init; }
    public decimal EscrowPortion { get; init; }
    public decimal RunningBalance { get; init; }
}
