namespace RenlaRa.Desktop.ViewModels.Accounts;

/// <summary>
/// Static source of truth for category dropdown labels and chip styling
/// on the four account cards. Keys match <c>AccountRowViewModel.ComputedCategory</c>.
/// </summary>
public static class CategoryViewModelFactory
{
    public static List<(string Label, string Color)> GetOptions() =>
    [
        ("Cash", "#2563eb"),
        ("Credit Card", "#ef4444"),
        ("Treasury / Econ", "#7c3aed"),
        ("Customer Credit", "#0891b2"),
        ("Vendor Credit", "#d97706"),
        ("Payroll Expense", "#059669"),
        ("Asset", "#d97706"),
        ("Investment", "#10b981"),
        ("Liability", "#dc2626"),
        ("Uncategorized", "#64748b")
    ];

    /// <summary>
    /// Several raw category names fold into one display label, such as Checking and Savings into
    /// Cash. Unknown names pass through unchanged.
    /// </summary>
    public static string GetSubTypeDisplayLabel(string category) => category switch
    {
        "Cash" or "Checking" or "Savings"             => "Cash",
        "Credit Card"                                 => "Credit Cards",
        "Treasury" or "EconomicOutlay"                => "Treasury / Econ",
        "Customer" or "AccountsReceivable"            => "Customer Credit",
        "Vendor" or "AccountsPayable"                 => "Vendor Credit",
        "Payroll"                                     => "Payroll Expense",
        "Asset" or "FixedAsset"                       => "Asset",
        "Investment"                                  => "Investment",
        "Liability"                                   => "Liability",
        _                                             => category
    };

    /// <summary>
    /// Treasury and EconomicOutlay share one label but keep separate sort positions.
    /// </summary>
    public static int GetSortOrder(string category) => category switch
    {
        "Cash" or "Checking" or "Savings"             => 0,
        "Credit Card"                                 => 1,
        "Treasury"                                    => 2,
        "EconomicOutlay"                              => 3,
        "Customer" or "AccountsReceivable"            => 4,
        "Vendor" or "AccountsPayable"                 => 5,
        "Payroll"                                     => 6,
        "Asset" or "FixedAsset"                       => 7,
        "Investment"                                  => 8,
        "Liability"                                   => 9,
        _                                             => 99
    };

    /// <summary>
    /// Normalises any value that might have been typed into the editable
    /// dropdown (old value, free text, case variants) to a canonical
    /// category. Any unknown value falls back to <c>Uncategorized</c>.
    /// </summary>
    public static string NormalizeCategory(string? category)
    {
        // Null, empty or whitespace input becomes Uncategorized.
        if (string.IsNullOrWhiteSpace(category))          return "Uncategorized";
        // FirstOrDefault on a tuple yields a default tuple whose Label is null when nothing
        // matches, so the null fallback applies. Only the exact option labels match, ignoring
        // case; aliases such as Checking do not.
        return GetOptions()
            .FirstOrDefault(o => string.Equals(o.Label, category, StringComparison.OrdinalIgnoreCase)).Label
            ?? "Uncategorized";
    }
}
