namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// Compact invoice identity suggested to a user building a Send Payment transaction.
/// </summary>
/// <param name="InvoiceId">Sales invoice aggregate id.</param>
/// <param name="InvoiceNumber">Human-readable invoice number, e.g. "INV-021".</param>
/// <param name="Amount">Invoice total.</param>
/// <param name="CustomerName">Optional customer label for disambiguation.</param>
/// <param name="LinkedSplitId">Historical bank/cash split already linked to this invoice, if any.</param>
public sealed record PaidInvoiceLink(
    Guid InvoiceId,
    string InvoiceNumber,
    decimal Amount,
    string? CustomerName,
    Guid? LinkedSplitId)
{
    /// <summary>Display label rendered in the picker: "INV-021 • $1,500.00 • Customer".</summary>
    public string DisplayLabel => string.IsNullOrEmpty(CustomerName)
        ? $"{InvoiceNumber} • {Amount:C}"
        : $"{InvoiceNumber} • {Amount:C} • {CustomerName}";
}
