namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Filtering options for bank account listing.
/// </summary>
public record BankAccountFilterOptions(
    bool HideZeroBalance = false,
    bool HideNoPendingTransactions = false)
{
    /// <summary>
    /// Default filter options with no filtering applied.
    /// </summary>
    public static readonly BankAccountFilterOptions Default = new();
}
