using System;

namespace RenlaRa.Application.Accounts.DTOs;

/// <summary>
/// Lightweight contract header for loans.
/// </summary>
public record LoanSummaryDto(
    Guid AccountId,
    string Name,
    string AccountType,
    decimal OriginalAmount,
    decimal CurrentBalance,
    decimal InterestRate,
    string InterestType,
    decimal PaymentAmount,
    string PaymentFrequency,
    int TermMonths,
    int RemainingPayments,
    decimal TotalInterestEstimated,
    decimal PayoffProgress,
    DateOnly? MaturityDate,
    string LenderName);
