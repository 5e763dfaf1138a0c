/*
 * Holds one candidate transaction's values, fixed at construction, and derives display text from
 * them on every read: a formatted date, a currency amount, and a transfer note.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.Dialogs;

/// <summary>
/// Display model for a duplicate candidate transaction.
/// </summary>
public class DuplicateCandidateDisplay
{
    public Guid TransactionId { get; init; }
    public DateOnly Date { get; init; }
    public string DateDisplay => Date.ToString("MM/dd/yyyy");
    public decimal Amount { get; init; }
    /// <summary>
    /// "C2" follows the current culture, e.g. 12.5 becomes "$12.50" under en-US.
    /// </summary>
    public string AmountDisplay => Amount.ToString("C2");
    public bool IsTransfer { get; init; }
    public string? TransferAccountName { get; init; }
    /// <summary>
    /// Non-transfers get an empty string, and a missing account name shows as "?".
    /// </summary>
    public string TransferInfo => IsTransfer ? $"Transfer to {TransferAccountName ?? "?"}" : "";
    public string AccountName { get; init; } = "";
    public string PayeeName { get; init; } = "";
    public string Status { get; init; } = "";
}
