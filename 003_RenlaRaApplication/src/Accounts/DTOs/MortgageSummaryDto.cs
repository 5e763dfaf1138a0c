/*
 * Immutable record carrying one mortgage account's terms, balances, payment parts, schedule dates
 * and lender and property details as flat values.
 */
namespace RenlaRa.Application.Accounts.DTOs;

/// <summary>
/// No check ties HasPmi to PmiAmount or makes TotalMonthlyPayment match its parts, so callers must
/// keep them consistent.
/// </summary>
public record MortgageSummaryDto(
    Guid AccountId,
    string Name,
    decimal OriginalAmount,
    decimal CurrentBalance,
    decimal InterestRate,
    string InterestType,
    decimal PaymentAmount,
    decimal? EscrowAmount,
    decimal? PmiAmount,
    decimal TotalMonthlyPayment,
    int TermMonths,
    int RemainingPayments,
    decimal TotalInterestEstimated,
    decimal PayoffProgress,
    DateOnly? MaturityDate,
    DateOnly? LoanStartDate,
    string? LenderName,
    string? LoanNumber,
    string? PropertyAddress,
    decimal? PurchasePrice,
    decimal? DownPayment,
    bool HasPmi,
    string PaymentFrequency,
    decimal? CreditLimit,
    DateOnly? DrawPeriodEndDate);
