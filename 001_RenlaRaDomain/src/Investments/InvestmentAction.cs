namespace RenlaRa.Domain.Investments;

/// <summary>
/// Represents the type of investment action.
/// </summary>
public enum InvestmentAction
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
    /// Dividend payment received.
    /// </summary>
    Dividend,

    /// <summary>
    /// Reinvestment of dividends.
    /// </summary>
    DividendReinvest,

    /// <summary>
    /// Stock split.
    /// </summary>
    Split,

    /// <summary>
    /// Transfer of securities (in or out).
    /// </summary>
    Transfer
}
