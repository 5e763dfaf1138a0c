/*
 * Immutable per-year mortgage totals: interest, principal, escrow, payments, payment count and
 * year-end balance.
 */
namespace RenlaRa.Application.Accounts.DTOs;

public record MortgageAnnualInterestDto(
    int Year,
    decimal TotalInterestPaid,
    decimal TotalPrincipalPaid,
    decimal TotalEscrowPaid,
    decimal TotalPayments,
    int PaymentCount,
    decimal EndingBalance);
