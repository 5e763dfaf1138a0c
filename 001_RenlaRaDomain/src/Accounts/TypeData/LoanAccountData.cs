/*
 * Init-only records holding a loan's amounts, rate, term, payment schedule and optional property,
 * escrow, PMI and credit-line details, plus a list of dated rate periods.
 */
namespace RenlaRa.Domain.Accounts.TypeData;

public record LoanRatePeriod
{
    public DateOnly EffectiveDate { get; init; }
    public decimal InterestRate { get; init; }
    public decimal MonthlyEscrow { get; init; }
    /// <summary>
    /// Term and balance are nullable here, so a period can leave them unset while still giving a
    /// rate and escrow.
    /// </summary>
    public int? TermMonths { get; init; }
    public decimal? Balance { get; init; }
}

/// <summary>
/// Mortgage/loan details.
/// </summary>
public record LoanAccountData
{
    /// <summary>
    /// The default is null despite the non-nullable type, so whoever builds the record must set it.
    /// </summary>
    public string LoanNumber { get; init; } = null!;
    public decimal OriginalAmount { get; init; }
    public decimal? PurchasePrice { get; init; }
    public decimal? DownPayment { get; init; }
    public decimal InterestRate { get; init; }
    public string InterestType { get; init; } = "Fixed";
    public int TermMonths { get; init; }
    public decimal PaymentAmount { get; init; }
    public string PaymentFrequency { get; init; } = "Monthly";
    public DateOnly? MaturityDate { get; init; }
    public string? LenderName { get; init; }
    public DateOnly? NextPaymentDate { get; init; }
    public string? PropertyAddress { get; init; }
    public decimal? EscrowAmount { get; init; }
    public bool HasPmi { get; init; }
    public decimal? PmiAmount { get; init; }
    public DateOnly? LoanStartDate { get; init; }
    public decimal? CreditLimit { get; init; }
    public DateOnly? DrawPeriodEndDate { get; init; }
    public decimal ExtraPaymentAmount { get; init; }
    /// <summary>
    /// Record equality compares this list by reference, so two loans with identical periods in
    /// separate lists are not equal.
    /// </summary>
    public List<LoanRatePeriod> RatePeriods { get; init; } = [];
}
