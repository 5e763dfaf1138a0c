namespace RenlaRa.Desktop.Dialogs;

/// <summary>
/// Reusable row DTO for "select one of N" pickers in dialogs.
/// Carries the underlying transaction identity plus display fields and an IsSelected flag
/// the host can two-way bind a RadioButton/CheckBox to.
/// </summary>
public class SelectableMatchCandidate
{
    public Guid TransactionId { get; init; }
    public DateOnly Date { get; init; }
    public string AccountName { get; init; } = "";
    public string PayeeName { get; init; } = "";
    public decimal Amount { get; init; }
    /// <summary>
    /// Formatted with the current culture's currency, for example 1234.5 shows as $1,234.50 under
    /// en-US.
    /// </summary>
    public string AmountDisplay => Amount.ToString("C2");
    public string DateDisplay => Date.ToString("MM/dd");
    /// <summary>
    /// Plain property with no change notification, so UI bound to it won't see changes made in
    /// code.
    /// </summary>
    public bool IsSelected { get; set; }
}
