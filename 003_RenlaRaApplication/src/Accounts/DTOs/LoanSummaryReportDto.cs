/*
 * Immutable record pairing a list of loan summaries with their totals, average rate and estimated
 * interest.
 */
namespace RenlaRa.Application.Accounts.DTOs;

public record LoanSummaryReportDto(
    IReadOnlyList<LoanSummaryDto> Loans,
    decimal TotalOriginalAmount,
    decimal TotalCurrentBalance,
    decimal TotalMonthlyPayments,
    decimal AverageInterestRate,
    decimal TotalInterestEstimated);
