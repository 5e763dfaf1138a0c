namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// Security-type filter of the holdings list; All shows every holding.
/// </summary>
public enum HoldingsFilter
{
    All,
    Stocks,
    ETFs,
    MutualFunds,
    Bonds,
    Crypto
}

/// <summary>
/// Sort key of the holdings list; the direction is HoldingsViewModel.SortDescending.
/// </summary>
public enum HoldingsSort
{
    Symbol,
    Value,
    GainLoss,
    GainLossPercent,
    DayChange
}

/// <summary>
/// Transaction-kind filter of the investment transactions list; All shows every kind.
/// </summary>
public enum InvestmentTransactionFilter
{
    All,
    Buys,
    Sells,
    Dividends,
    Transfers,
    Fees,
    Other
}

/// <summary>
/// Order of the investment transactions list.
/// </summary>
public enum InvestmentTransactionSort
{
    DateDesc,
    DateAsc,
    Symbol,
    Amount,
    Type
}
