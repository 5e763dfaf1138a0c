/*
 * Immutable escrow terms in effect from a date; term and balance are optional.
 */
using System;

namespace RenlaRa.Application.Accounts.DTOs;

public record EscrowPeriodDto(
    DateOnly EffectiveDate,
    decimal InterestRate,
    decimal MonthlyEscrow,
    int? TermMonths,
    decimal? Balance);
