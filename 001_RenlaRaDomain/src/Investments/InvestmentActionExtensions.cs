namespace RenlaRa.Domain.Investments;

/// <summary>
/// Extension methods for InvestmentAction enum.
/// </summary>
public static class InvestmentActionExtensions
{
    /// <summary>
    /// Determines if this action adds shares to the position.
    /// </summary>
    public static bool AddsShares(this InvestmentAction action)
    {
        // Transfer counts as adding shares here even though it can move shares out; callers must
        // use the quantity sign for direction.
        return action is InvestmentAction.Buy 
            or InvestmentAction.DividendReinvest 
            or InvestmentAction.Transfer;
    }

    /// <summary>
    /// Determines if this action removes shares from the position.
    /// </summary>
    public static bool RemovesShares(this InvestmentAction action)
    {
        return action is InvestmentAction.Sell;
    }

    /// <summary>
    /// Determines if this action affects cost basis.
    /// </summary>
    public static bool AffectsCostBasis(this InvestmentAction action)
    {
        // Dividend and Transfer change no cost basis, while Split does even though it moves no
        // cash.
        return action is InvestmentAction.Buy 
            or InvestmentAction.Sell 
            or InvestmentAction.DividendReinvest
            or InvestmentAction.Split;
    }

    /// <summary>
    /// Gets the display name for this action.
    /// </summary>
    public static string GetDisplayName(this InvestmentAction action)
    {
        // Unlisted actions fall back to the enum name rather than throwing.
        return action switch
        {
            InvestmentAction.Buy => "Buy",
            InvestmentAction.Sell => "Sell",
            InvestmentAction.Dividend => "Dividend",
            InvestmentAction.DividendReinvest => "Dividend Reinvest",
            InvestmentAction.Split => "Split",
            InvestmentAction.Transfer => "Transfer",
            _ => action.ToString()
        };
    }
}
