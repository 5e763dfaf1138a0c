namespace RenlaRa.Application.Reports.Services;

/// <summary>
/// Classification result for a category in P&L context.
/// </summary>
public record PLClassification(
    PLSectionType Section,
    string DisplayName,
    string? GroupName);

/// <summary>
/// Default implementation of P&L classification service.
/// </summary>
/// <remarks>
/// This implementation relies on the category's Type field from the database
/// rather than hardcoded category name patterns. The CategoryType determines
/// where each category appears in the P&L statement:
/// - Income → Revenue section
/// - CostOfGoodsSold → COGS section
/// - Expense → Operating Expenses (grouped by first path segment)
/// - OtherIncome → Other Income section
/// - OtherExpense → Other Expenses section
/// 
/// For categories without explicit Type info, falls back to sign-based classification:
/// - Negative amounts → Operating Expenses (money going out)
/// - Zero or positive amounts → Revenue (money coming in)
/// </remarks>
public class ProfitLossClassificationService : IProfitLossClassificationService
{
    /// <summary>
    /// Empty or null names split by sign alone. With a type the amount is ignored; without one,
    /// negatives become operating expense and zero or positive become revenue.
    /// </summary>
    public PLClassification Classify(string? categoryName, decimal amount, string? categoryType = null)
    {
        // Uncategorized
        if (string.IsNullOrEmpty(categoryName))
        {
            return amount < 0
                ? new PLClassification(PLSectionType.OperatingExpense, "Uncategorized Expenses", "Expenses")
                : new PLClassification(PLSectionType.Revenue, "Uncategorized Revenue", null);
        }

        // Use category type from database if available (preferred)
        if (categoryType != null)
        {
            return ClassifyByType(categoryName, categoryType);
        }

        // Fallback: classify by sign when no type info available
        // This handles legacy imports or partial data scenarios
        if (amount < 0)
        {
            return new PLClassification(PLSectionType.OperatingExpense, GetDisplayName(categoryName), "Expenses");
        }
        else
        {
            return new PLClassification(PLSectionType.Revenue, GetDisplayName(categoryName), null);
        }
    }

    /// <summary>
    /// A true result means the row is outside P&amp;L. Asset, liability and equity types count as
    /// transfers because they are balance sheet tracking accounts.
    /// </summary>
    public bool IsTransfer(string? categoryName, bool isTransferFlag, string? categoryType = null)
    {
        // Explicit transfer flag
        if (isTransferFlag) return true;

        // Legacy: category name is [Transfer]
        if (string.Equals(categoryName, "[Transfer]", StringComparison.OrdinalIgnoreCase)) return true;

        // Type-based: category type is explicitly "Transfer"
        if (string.Equals(categoryType, "Transfer", StringComparison.OrdinalIgnoreCase)) return true;

        // Balance sheet types are not P&L items (tracking accounts)
        if (categoryType != null)
        {
            // Type comparison is case-insensitive, matching the OrdinalIgnoreCase checks above.
            var type = categoryType.ToLowerInvariant();
            if (type is "asset" or "liability" or "equity") return true;
        }

        return false;
    }

    public IReadOnlyList<string> GetExpenseGroupNames()
    {
        // Group names come from the database hierarchy
        return [];
    }

    /// <summary>
    /// Classifies a category using its Type field from the database.
    /// This is the preferred classification method as it uses the actual category definition.
    /// </summary>
    private static PLClassification ClassifyByType(string categoryName, string categoryType)
    {
        var displayName = GetDisplayName(categoryName);
        var (firstSegment, leaf) = SplitCategoryPath(categoryName);

        // Only expenses get a group: "Auto:Gas" gives leaf "Gas" in group "Auto", and an
        // unsegmented expense falls into "Expenses". Unknown types land in Uncategorized with the
        // full name.
        return categoryType.ToLowerInvariant() switch
        {
            "income" => new PLClassification(PLSectionType.Revenue, displayName, null),
            "costofgoodssold" => new PLClassification(PLSectionType.CostOfGoodsSold, displayName, null),
            "expense" => new PLClassification(PLSectionType.OperatingExpense, leaf, firstSegment ?? "Expenses"),
            "otherincome" => new PLClassification(PLSectionType.OtherIncome, displayName, null),
            "otherexpense" => new PLClassification(PLSectionType.OtherExpense, displayName, null),
            // Balance sheet types shouldn't reach here, but handle gracefully
            _ => new PLClassification(PLSectionType.Uncategorized, categoryName, null)
        };
    }

    /// <summary>
    /// Splits a colon-delimited category path into group (first segment) and leaf (rest).
    /// Supports paths such as "Auto:Gas" and "Auto &amp; Transport:Fuel".
    /// </summary>
    private static (string? Group, string Leaf) SplitCategoryPath(string categoryName)
    {
        var colonIndex = categoryName.IndexOf(':');
        // A leading colon (index 0) is not a split, so ":Gas" stays whole with no group. Only the
        // first colon splits: "A:B:C" gives group "A" and leaf "B:C". The group is not trimmed but
        // the leaf is.
        if (colonIndex > 0)
        {
            return (categoryName[..colonIndex], categoryName[(colonIndex + 1)..].Trim());
        }

        return (null, categoryName);
    }

    /// <summary>
    /// Gets the display name (leaf segment) from a potentially hierarchical category name.
    /// </summary>
    private static string GetDisplayName(string categoryName)
    {
        var colonIndex = categoryName.IndexOf(':');
        return colonIndex > 0
            ? categoryName[(colonIndex + 1)..].Trim()
            : categoryName;
    }
}
