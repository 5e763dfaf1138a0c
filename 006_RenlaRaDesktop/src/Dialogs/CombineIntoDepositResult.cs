namespace RenlaRa.Desktop.Dialogs;

/// <summary>Result of the Combine into Deposit dialog.</summary>
public record CombineIntoDepositResult(
    bool Accepted,
    DateOnly Date,
    string Payee,
    string? Memo)
{
    /// <summary>
    /// Accepted is false, so callers should check it before using the date, which is today's local
    /// date, or the empty payee.
    /// </summary>
    public static CombineIntoDepositResult Cancelled()
        => new(false, DateOnly.FromDateTime(DateTime.Today), string.Empty, null);
}
