using System;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// View-model-level transaction data with a decimal-typed amount suitable for Schedule C line items.
/// </summary>
internal class ScheduleCTransactionData
{
    public Guid Id { get; init; }
    public string Payee { get; init; } = string.Empty;
    public DateTime Date { get; init; }
    public decimal Amount { get; init; }
    public string? Category { get; init; }
    /// <summary>
    /// CategoryType is kept as a string and may be null when the transaction has no category.
    /// </summary>
    public string? CategoryType { get; init; }
    public Guid AccountId { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public bool IsTransfer { get; init; }
    /// <summary>
    /// Defaults to 100 so a transaction counts in full unless a lower percentage is given, e.g. 50
    /// for meals.
    /// </summary>
    public decimal DeductiblePercent { get; init; } = 100;
}
