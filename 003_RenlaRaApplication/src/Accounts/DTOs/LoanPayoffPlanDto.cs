/*
 * Holds a loan payoff comparison between the current schedule and an accelerated one as init-only
 * records with no logic of their own. The header record carries balances, dates and interest
 * totals for both paths, and its list holds one entry per payment with both balances side by side.
 */
using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Accounts.DTOs;

/// <summary>
/// Paired schedule comparison: current trajectory vs. accelerated payoff.
/// </summary>
public record LoanPayoffProjectionDto
{
    public Guid AccountId { get; init; }
    /// <summary>
    /// Has no default, so it stays null unless an initializer sets it.
    /// </summary>
    public string AccountName { get; init; }
    public decimal CurrentBalance { get; init; }
    public decimal InterestRate { get; init; }
    public decimal CurrentPayment { get; init; }
    public decimal ExtraPayment { get; init; }
    public decimal StoredExtraPayment { get; init; }
    public DateOnly CurrentPayoffDate { get; init; }
    public DateOnly AcceleratedPayoffDate { get; init; }
    public decimal CurrentTotalInterest { get; init; }
    public decimal AcceleratedTotalInterest { get; init; }
    public decimal InterestSaved { get; init; }
    public int MonthsSaved { get; init; }
    /// <summary>
    /// Defaults to an empty array, so readers get an empty list instead of null when no schedule is
    /// set.
    /// </summary>
    public IReadOnlyList<PayoffComparisonEntry> ComparisonSchedule { get; init; } = Array.Empty<PayoffComparisonEntry>();
}

/// <summary>
/// Parallel projection entry for Current vs. Accelerated comparison.
/// </summary>
public record PayoffComparisonEntry(
    int PaymentNumber,
    DateOnly Date,
    decimal CurrentBalance,
    decimal AcceleratedBalance);
