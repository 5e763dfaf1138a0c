namespace RenlaRa.Domain.Investments;

/// <summary>
/// Represents the type of investment transaction detected from data.
/// More specific than InvestmentAction for UI classification.
/// </summary>
public enum InvestmentTransactionType
{
    /// <summary>
    /// Purchase of a security.
    /// </summary>
    Buy,

    /// <summary>
    /// Sale of a security.
    /// </summary>
    Sell,

    /// <summary>
    /// Dividend or interest payment.
    /// </summary>
    Dividend,

    /// <summary>
    /// Transfer of securities or cash.
    /// </summary>
    Transfer,

    /// <summary>
    /// Tax transaction.
    /// </summary>
    Tax,

    /// <summary>
    /// Fee transaction.
    /// </summary>
    Fee,

    /// <summary>
    /// Interest payment (bonds, cash).
    /// </summary>
    Interest,

    /// <summary>
    /// Cash contribution to account.
    /// </summary>
    Contribution,

    /// <summary>
    /// Distribution from account.
    /// </summary>
    Distribution,

    /// <summary>
    /// Stock split.
    /// </summary>
    StockSplit,

    /// <summary>
    /// Unknown or other type.
    /// </summary>
    Other = 99
}
