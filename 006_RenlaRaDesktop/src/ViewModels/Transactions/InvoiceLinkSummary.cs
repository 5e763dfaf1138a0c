namespace RenlaRa.Desktop.ViewModels.Transactions;

/// <summary>
/// Compact invoice identity rendered in the transaction editor's Linked invoice dropdown.
/// </summary>
/// <param name="InvoiceId">Sales invoice aggregate id.</param>
/// <param name="InvoiceNumber">Human-readable number, e.g. "INV-021".</param>
/// <param name="Amount">Current total amount.</param>
/// <param name="CustomerName">Optional customer label for disambiguation.</param>
/// <param name="LinkedSplitId">Bank/cash split already linked to this invoice, if any.</param>
public sealed record InvoiceLinkSummary(
    Guid InvoiceId,
    string InvoiceNumber,
    decimal Amount,
    string? CustomerName,
    Guid? LinkedSplitId);
