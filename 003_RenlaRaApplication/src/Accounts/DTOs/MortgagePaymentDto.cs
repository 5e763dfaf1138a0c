/*
 * Immutable record of one mortgage payment, split into principal, interest and escrow, with a
 * running balance.
 */
using System;

namespace RenlaRa.Application.Accounts.DTOs;

public record MortgagePaymentDto(
    DateOnly Date,
    string Description,
    decimal TotalAmount,
    decimal PrincipalPortion,
    decimal InterestPortion,
    decimal EscrowPortion,
    decimal RunningBalance);
