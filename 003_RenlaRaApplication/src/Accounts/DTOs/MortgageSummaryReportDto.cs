/*
 * Bundles a mortgage summary with its payment, per-year and escrow histories, plus lifetime totals
 * and equity.
 */
using System.Collections.Generic;

namespace RenlaRa.Application.Accounts.DTOs;

/// <summary>
/// Record equality compares the lists by reference, so equal contents in different lists are
/// unequal.
/// </summary>
public record MortgageSummaryReportDto(
    MortgageSummaryDto Mortgage,
    IReadOnlyList<MortgagePaymentDto> PaymentHistory,
    IReadOnlyList<MortgageAnnualInterestDto> AnnualSummary,
    decimal TotalPrincipalPaid,
    decimal TotalInterestPaid,
    decimal TotalEscrowPaid,
    decimal TotalPaid,
    decimal Equity,
    decimal ClosingCostsFinanced,
    IReadOnlyList<EscrowPeriodDto> EscrowHistory);
