using System;

namespace RenlaRa.Application.Accounts.DTOs;

/// <summary>
/// Per-account clearing-state balance split. RenlaRa uses one
/// register-balance concept: Pending / Cleared / Reconciled. BankCleared is a
/// read-only convenience sum of Cleared + Reconciled for UI and bank matching.
/// </summary>
public record AccountBalanceBreakdownDto
{
    /// <summary>
    /// Each balance covers one clearing state only, so a leg is counted in exactly one of the
    /// three; TotalBalance and PostedBalance rely on that to avoid double counting.
    /// </summary>
    public Guid AccountId { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public decimal ReconciledBalance { get; init; }
    public decimal ClearedBalance { get; init; }
    public decimal PendingBalance { get; init; }

    /// <summary>
    /// Counts pair with the balances above by state. Example: 2 reconciled legs of 50 and 1 pending
    /// leg of 10 give ReconciledCount 2, PendingCount 1, TotalBalance 110, PostedBalance 100.
    /// </summary>
    public int ReconciledCount { get; init; }
    public int ClearedCount { get; init; }
    public int PendingCount { get; init; }

    /// <summary>Sum of all three balances.</summary>
    public decimal TotalBalance => ReconciledBalance + ClearedBalance + PendingBalance;

    /// <summary>
    /// Sum of Cleared + Reconciled, excluding Pending.
    /// </summary>
    public decimal PostedBalance => ReconciledBalance + ClearedBalance;

    /// <summary>
    /// Friendlier alias for the bank-clearing-state total: Cleared + Reconciled.
    /// </summary>
    public decimal BankClearedBalance => PostedBalance;

    /// <summary>
    /// Date of the most recent "Reconciled" leg, if any.
    /// </summary>
    public DateOnly? LatestReconciledDate { get; init; }
}
