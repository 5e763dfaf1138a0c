/*
 * Carries a loan's amortization schedule for output: one AmortizationEntryDto for each payment,
 * giving that payment's split and running totals, inside LoanAmortizationScheduleDto, which adds
 * loan-level summary figures and progress.
 */
namespace RenlaRa.Application.Accounts.DTOs;

public record AmortizationEntryDto(
    int PaymentNumber,
    DateOnly PaymentDate,
    decimal PaymentAmount,
    decimal PrincipalPortion,
    decimal InterestPortion,
    decimal EscrowPortion,
    decimal ExtraPayment,
    decimal RemainingBalance,
    decimal CumulativeInterest,
    decimal CumulativePrincipal);

public record LoanAmortizationScheduleDto
{
    public Guid AccountId { get; init; }
    public string AccountName { get; init; } = null!;
    public decimal OriginalAmount { get; init; }
    public decimal InterestRate { get; init; }
    public int TermMonths { get; init; }
    public decimal MonthlyPayment { get; init; }
    public decimal TotalInterest { get; init; }
    public decimal TotalCost { get; init; }
    public int CurrentPaymentNumber { get; init; }
    public int RemainingPayments { get; init; }
    public decimal PayoffProgress { get; init; }
    /// <summary>
    /// This starts as an empty list, so a schedule with no payments comes out empty rather than
    /// null.
    /// </summary>
    public List<AmortizationEntryDto> Entries { get; init; } = new();
}
