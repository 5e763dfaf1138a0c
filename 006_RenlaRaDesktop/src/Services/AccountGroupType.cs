namespace RenlaRa.Desktop.Services;

/// <summary>
/// High-level account groupings shown in the sidebar.
/// </summary>
public enum AccountGroupType
{
    /// <summary>
    /// CashAndBanking is member zero, so a default group value lands here.
    /// </summary>
    CashAndBanking,
    CreditCards,
    Investments,
    Loans,
    Other
}
