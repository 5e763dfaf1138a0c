/*
 * One transaction row behind a report figure, with id, date, payee, optional memo, amount,
 * category and account name.
 */
using System;

namespace RenlaRa.Desktop.ViewModels.Reports;

public class TransactionDrilldownItem
{
    public Guid TransactionId { get; init; }
    public DateTime Date { get; init; }
    public string Payee { get; init; } = string.Empty;
    public string? Memo { get; init; }
    public decimal Amount { get; init; }
    public string Category { get; init; } = string.Empty;
    public string AccountName { get; init; } = string.Empty;
}
