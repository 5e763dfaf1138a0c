/*
 * Gives InvestmentTransactionType values display text, maps Plaid's type and subtype strings onto
 * the enum, and sorts types into those that change share quantity and those that count as cash
 * flow. Every method is a pure function of its arguments.
 */
namespace RenlaRa.Domain.Investments;

/// <summary>
/// Extension methods for InvestmentTransactionType enum.
/// </summary>
public static class InvestmentTransactionTypeExtensions
{
    /// <summary>
    /// Gets the display name for the transaction type.
    /// </summary>
    public static string GetDisplayName(this InvestmentTransactionType type)
    {
        return type switch
        {
            InvestmentTransactionType.Buy => "Buy",
            InvestmentTransactionType.Sell => "Sell",
            InvestmentTransactionType.Dividend => "Dividend",
            InvestmentTransactionType.Transfer => "Transfer",
            InvestmentTransactionType.Tax => "Tax",
            InvestmentTransactionType.Fee => "Fee",
            InvestmentTransactionType.Interest => "Interest",
            InvestmentTransactionType.Contribution => "Contribution",
            InvestmentTransactionType.Distribution => "Distribution",
            InvestmentTransactionType.StockSplit => "Stock Split",
            InvestmentTransactionType.Other => "Other",
            _ => type.ToString()
        };
    }

    /// <summary>
    /// Maps a Plaid investment transaction type to our enum.
    /// </summary>
    public static InvestmentTransactionType FromPlaidType(string type, string subtype)
    {
        // First check subtype for more specific classification
        if (!string.IsNullOrWhiteSpace(subtype))
        {
            // The subtype is checked first and without regard to case. Only "contribution" and
            // "distribution" override the type; any other subtype falls through to the type
            // mapping. For example, type "cash" with subtype "Contribution" gives Contribution
            // rather than Transfer.
            switch (subtype.ToLowerInvariant())
            {
                case "contribution":
                    return InvestmentTransactionType.Contribution;
                case "distribution":
                    return InvestmentTransactionType.Distribution;
            }
        }

        // A null, empty or whitespace type gives Other, unless the subtype has already matched
        // above.
        if (string.IsNullOrWhiteSpace(type))
            return InvestmentTransactionType.Other;

        // Both "cash" and "transfer" map to Transfer, and "split" maps to StockSplit. Any
        // unrecognised string gives Other instead of throwing.
        return type.ToLowerInvariant() switch
        {
            "buy" => InvestmentTransactionType.Buy,
            "sell" => InvestmentTransactionType.Sell,
            "dividend" => InvestmentTransactionType.Dividend,
            "cash" => InvestmentTransactionType.Transfer, // Cash movements like deposits/withdrawals
            "transfer" => InvestmentTransactionType.Transfer,
            "fee" => InvestmentTransactionType.Fee,
            "interest" => InvestmentTransactionType.Interest,
            "tax" => InvestmentTransactionType.Tax,
            "split" => InvestmentTransactionType.StockSplit,
            _ => InvestmentTransactionType.Other
        };
    }

    /// <summary>
    /// Determines if this type affects share quantity.
    /// </summary>
    public static bool AffectsQuantity(this InvestmentTransactionType type)
    {
        // Transfer counts here but not in IsCashFlow. Dividend, Fee and the other cash-flow types
        // give false.
        return type is InvestmentTransactionType.Buy 
            or InvestmentTransactionType.Sell 
            or InvestmentTransactionType.Transfer 
            or InvestmentTransactionType.StockSplit;
    }

    /// <summary>
    /// Determines if this type affects cash balance.
    /// </summary>
    public static bool IsCashFlow(this InvestmentTransactionType type)
    {
        // InvestmentTransaction.IsCashFlow reads this method. Buy, Sell, Transfer, StockSplit and
        // Other all give false, so this set and the AffectsQuantity set never overlap.
        return type is InvestmentTransactionType.Dividend 
            or InvestmentTransactionType.Interest
            or InvestmentTransactionType.Fee
            or InvestmentTransactionType.Tax
            or InvestmentTransactionType.Contribution
            or InvestmentTransactionType.Distribution;
    }
}
