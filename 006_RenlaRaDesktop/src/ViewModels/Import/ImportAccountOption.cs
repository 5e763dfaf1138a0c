namespace RenlaRa.Desktop.ViewModels.Import;

/// <summary>
/// Account option for import (account to import transactions into)
/// </summary>
public class ImportAccountOption
{
    /// <summary>
    /// Account ID
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Account name
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Display name with account number: "Total Checking (****1234)"
    /// </summary>
    public string DisplayName
    {
        get
        {
            // The stored number is shown after the mask as is, so it is expected to hold only the
            // last digits; a full number would be displayed in full. Null or empty shows the plain
            // name with no parentheses.
            if (!string.IsNullOrEmpty(AccountNumber))
                return $"{Name} (****{AccountNumber})";
            return Name;
        }
    }

    /// <summary>
    /// Account type
    /// </summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// Current balance
    /// </summary>
    public decimal Balance { get; set; }

    /// <summary>
    /// Current balance formatted: "$2,456.78"
    /// </summary>
    public string BalanceDisplay
    {
        get
        {
            // Currency symbol, separators and the sign of negative balances come from the current
            // culture, so "$2,456.78" appears only under a US-style culture.
            return Balance.ToString("C2");
        }
    }

    /// <summary>
    /// Account number (for bank/credit card accounts)
    /// </summary>
    public string? AccountNumber { get; set; }

    /// <summary>
    /// Whether this account is recommended as best match
    /// </summary>
    public bool IsRecommended { get; set; }

    /// <summary>
    /// Reason for recommendation ("Account number match", "Type match", etc)
    /// </summary>
    public string? RecommendationReason { get; set; }

    /// <summary>
    /// Match score (0-100) for sorting
    /// </summary>
    public int MatchScore { get; set; }
}
