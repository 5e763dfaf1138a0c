using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Infers the RenlaRa <see cref="CategoryType"/> from a QBO account type string
/// (as reported by the QuickBooks COA export) or from the account name itself.
/// 
/// QBO exports give us the authoritative account type (Income, Expenses, Bank, etc.).
/// For cases where we only have the name, we fall back to pattern matching.
/// </summary>
public static class QboCategoryTypeInferrer
{
    /// <summary>
    /// Patterns that indicate a name should be treated as Cost of Goods Sold.
    /// </summary>
    private static readonly string[] CostOfGoodsSoldPatterns = new[]
    {
        "COST OF GOODS", "COGS", "COST OF SALES", "COST OF REVENUE",
        "MATERIAL COST", "FREIGHT AND SHIPPING", "MERCHANT ACCOUNT FEE",
    };

    /// <summary>
    /// Patterns that indicate a name should be treated as Other Income.
    /// </summary>
    private static readonly string[] OtherIncomePatterns = new[]
    {
        "INTEREST INCOME", "DIVIDEND INCOME", "OTHER INCOME", "GAIN ON SALE",
        "RENTAL INCOME", "INVESTMENT INCOME", "CAPITAL GAINS", "MISCELLANEOUS INCOME",
    };

    /// <summary>
    /// Patterns that indicate a name should be treated as Other Expense.
    /// </summary>
    private static readonly string[] OtherExpensePatterns = new[]
    {
        "DEPRECIATION", "AMORTIZATION", "PENALTIES", "INTEREST EXPENSE",
        "BANK SERVICE CHARGES", "BANK SERVICE CHARGE", "OTHER EXPENSE",
        "LOSS ON SALE", "BANK FEE", "LATE FEE", "FINANCE CHARGE", "ASK MY ACCOUNTANT",
    };

    /// <summary>
    /// Patterns that indicate a name should be treated as Asset.
    /// </summary>
    private static readonly string[] AssetPatterns = new[]
    {
        "ACCOUNTS RECEIVABLE", "UNDEPOSITED FUNDS", "INVENTORY", "PREPAID",
        "FIXED ASSET", "ESCROW", "CLOSING COSTS", "SECURITY DEPOSIT",
        "OTHER CURRENT ASSET", "OTHER ASSET",
    };

    /// <summary>
    /// Patterns that indicate a name should be treated as Liability.
    /// </summary>
    private static readonly string[] LiabilityPatterns = new[]
    {
        "ACCOUNTS PAYABLE", "BANK LOAN", "PAYROLL LIABILITIES", "PAYROLL LIABILITY",
        "LINE OF CREDIT", "MORTGAGE", "NOTE PAYABLE", "NOTES PAYABLE",
        "SALES TAX PAYABLE", "OTHER CURRENT LIABILITY", "LONG TERM LIABILITY",
        "CREDIT CARD",
    };

    /// <summary>
    /// Patterns that indicate a name should be treated as Equity.
    /// </summary>
    private static readonly string[] EquityPatterns = new[]
    {
        "OWNER'S DRAW", "OWNERS DRAW", "OWNER'S EQUITY", "OWNERS EQUITY",
        "RETAINED EARNINGS", "OPENING BALANCE EQUITY", "HOME EQUITY",
        "PERSONAL INVESTMENTS", "SHAREHOLDER", "PARTNER", "MEMBER",
    };

    /// <summary>
    /// Patterns that indicate a name should be treated as (regular) Income.
    /// </summary>
    private static readonly string[] IncomePatterns = new[]
    {
        "INCOME", "REVENUE", "SALES", "EARNINGS",
    };

    /// <summary>
    /// Infers a <see cref="CategoryType"/> from a full category path or leaf name.
    /// Works for QBO account names that don't have an explicit account type.
    /// </summary>
    public static CategoryType Infer(string categoryPath)
    {
        // A blank path falls to the same default as an unmatched one.
        if (string.IsNullOrWhiteSpace(categoryPath))
        {
            return CategoryType.Expense;
        }

        // Every pattern is upper case, so the invariant upper-casing makes the match ignore case.
        // Matching is by substring anywhere in the full path, including parent segments.
        var upper = categoryPath.ToUpperInvariant();

        // COGS must be checked before general Income/Expense
        if (ContainsAny(upper, CostOfGoodsSoldPatterns))
        {
            return CategoryType.CostOfGoodsSold;
        }

        if (ContainsAny(upper, OtherIncomePatterns))
        {
            return CategoryType.OtherIncome;
        }

        // This runs before the Liability check, so "Credit Card Interest Expense" becomes
        // OtherExpense and not Liability.
        if (ContainsAny(upper, OtherExpensePatterns))
        {
            return CategoryType.OtherExpense;
        }

        if (ContainsAny(upper, AssetPatterns))
        {
            return CategoryType.Asset;
        }

        if (ContainsAny(upper, LiabilityPatterns))
        {
            return CategoryType.Liability;
        }

        // "PARTNER" and "MEMBER" are substrings, so names such as "Membership Dues" become Equity.
        if (ContainsAny(upper, EquityPatterns))
        {
            return CategoryType.Equity;
        }

        // This runs last among the named groups, so "Sales Tax Payable" is caught earlier as
        // Liability rather than Income.
        if (ContainsAny(upper, IncomePatterns))
        {
            return CategoryType.Income;
        }

        // Default to Expense for the common case (almost all QBO categories are expenses)
        return CategoryType.Expense;
    }

    /// <summary>
    /// Infers <see cref="CategoryType"/> from the QBO account type string
    /// (as exported from QBO as "Account Type" column in the COA export).
    /// </summary>
    public static CategoryType? InferFromQboAccountType(string? qboAccountType)
    {
        if (string.IsNullOrWhiteSpace(qboAccountType))
        {
            return null;
        }

        // Surrounding spaces are trimmed, and the exact labels are compared in lower case.
        // Anything else goes on to the fuzzy rules.
        var lower = qboAccountType.ToLowerInvariant().Trim();

        return lower switch
        {
            "income" => CategoryType.Income,
            "cost of goods sold" => CategoryType.CostOfGoodsSold,
            "expenses" or "expense" => CategoryType.Expense,
            "other income" => CategoryType.OtherIncome,
            "other expense" => CategoryType.OtherExpense,
            "equity" => CategoryType.Equity,
            _ => InferFromQboAccountTypeFuzzy(lower),
        };
    }

    /// <summary>
    /// Fuzzy matching for QBO account types that don't match exact patterns.
    /// </summary>
    private static CategoryType? InferFromQboAccountTypeFuzzy(string lower)
    {
        // Map common QBO account types to our types
        if (lower is "bank" or "accounts receivable (a/r)" or "accounts receivable"
            or "other current asset" or "other current assets"
            or "fixed asset" or "other asset" or "fixed assets" or "other assets")
        {
            return CategoryType.Asset;
        }

        if (lower is "accounts payable (a/p)" or "accounts payable" or "credit card"
            or "other current liability" or "other current liabilities"
            or "long term liability" or "long term liabilities")
        {
            return CategoryType.Liability;
        }

        // These substring checks run after the exact labels, so "Other Income" has already been
        // handled. Any other label mentioning income maps to plain Income.
        if (lower.Contains("income") || lower.Contains("revenue"))
        {
            return CategoryType.Income;
        }

        // A label containing "cost of goods" that is not exactly "cost of goods sold" becomes
        // Expense, not CostOfGoodsSold.
        if (lower.Contains("expense") || lower.Contains("cost of goods"))
        {
            return CategoryType.Expense;
        }

        if (lower.Contains("asset"))
        {
            return CategoryType.Asset;
        }

        // Testing "liabilities" adds nothing, since every string containing it also contains
        // "liability".
        if (lower.Contains("liability") || lower.Contains("liabilities"))
        {
            return CategoryType.Liability;
        }

        if (lower.Contains("equity"))
        {
            return CategoryType.Equity;
        }

        // Unknown type → caller decides
        return null;
    }

    /// <summary>
    /// Checks whether the given category path is inferred
    /// to be of an income-like type.
    /// </summary>
    public static bool IsIncomeCategory(string categoryPath)
    {
        // A blank path infers Expense here, so it is never treated as income-like.
        return Infer(categoryPath).IsIncomeLike();
    }

    /// <summary>
    /// Checks whether the given category path is inferred
    /// to be of an expense-like type.
    /// </summary>
    public static bool IsExpenseCategory(string categoryPath)
    {
        return Infer(categoryPath).IsExpenseLike();
    }

    private static bool ContainsAny(string value, string[] patterns)
    {
        for (var i = 0; i < patterns.Length; i++)
        {
            if (value.Contains(patterns[i]))
            {
                return true;
            }
        }

        return false;
    }
}
