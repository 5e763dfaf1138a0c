/*
 * Carries one transaction's id, date, amount, payee and memo for the Combine into Deposit list,
 * and formats the date and amount as display text.
 */
namespace RenlaRa.Desktop.Dialogs;

/// <summary>Display row for the Combine into Deposit transaction list.</summary>
public class CombineIntoDepositRow
{
    public Guid Id { get; init; }
    public DateOnly Date { get; init; }
    public string DateDisplay => Date.ToString("MM/dd/yyyy");
    public decimal Amount { get; init; }
    /// <summary>
    /// Uses the current culture's currency format with two decimals, so 12.5 shows as $12.50 under
    /// en-US.
    /// </summary>
    public string AmountDisplay => Amount.ToString("C2");
    public string PayeeDisplay { get; init; } = string.Empty;
    public string MemoDisplay { get; init; } = string.Empty;
}
