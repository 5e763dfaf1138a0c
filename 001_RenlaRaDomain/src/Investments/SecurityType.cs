namespace RenlaRa.Domain.Investments;

/// <summary>
/// Represents the type of security.
/// </summary>
public enum SecurityType
{
    /// <summary>
    /// Stock/equity security.
    /// </summary>
    Equity,

    /// <summary>
    /// Exchange-traded fund.
    /// </summary>
    Etf,

    /// <summary>
    /// Mutual fund.
    /// </summary>
    MutualFund,

    /// <summary>
    /// Fixed income security (bond).
    /// </summary>
    FixedIncome,

    /// <summary>
    /// Cryptocurrency.
    /// </summary>
    Crypto,

    /// <summary>
    /// Cash equivalent.
    /// </summary>
    Cash,

    /// <summary>
    /// Option contract.
    /// </summary>
    Option,

    /// <summary>
    /// Derivative instrument.
    /// </summary>
    Derivative,

    /// <summary>
    /// Private investment fund.
    /// </summary>
    PrivateFund,

    /// <summary>
    /// Other/unknown security type.
    /// </summary>
    Other = 99
}
