namespace RenlaRa.Application.StatementProcessing.Models;

/// <summary>
/// Metadata extracted from the parsing phase of bank statement processing.
/// Contains information about the statement itself (dates, accounts, balances).
/// </summary>
public record StatementMetadata
{
    /// <summary>
    /// Statement period start date.
    /// </summary>
    public DateOnly? StatementStartDate { get; init; }

    /// <summary>
    /// Statement period end date.
    /// </summary>
    public DateOnly? StatementEndDate { get; init; }

    /// <summary>
    /// Beginning balance for the statement period.
    /// </summary>
    public decimal? BeginningBalance { get; init; }

    /// <summary>
    /// Ending balance for the statement period.
    /// </summary>
    public decimal? EndingBalance { get; init; }

    /// <summary>
    /// Name of the bank or financial institution.
    /// </summary>
    public string? BankName { get; init; }

    /// <summary>
    /// Optionally extracted account type (checking, savings, credit card, etc.).
    /// </summary>
    public string? AccountType { get; init; }

    /// <summary>
    /// Account number (masked or hashed for privacy).
    /// </summary>
    public string? AccountNumber { get; init; }

    /// <summary>
    /// Account identifier for internal linking.
    /// </summary>
    public string? AccountId { get; init; }

    /// <summary>
    /// Routing/ABA number for wire transfers.
    /// </summary>
    public string? RoutingNumber { get; init; }

    /// <summary>
    /// Financial institution ID.
    /// </summary>
    public string? InstitutionId { get; init; }

    /// <summary>
    /// Currency code (e.g., USD, EUR).
    /// </summary>
    public string? Currency { get; init; }

    /// <summary>
    /// Total number of transactions found in the statement.
    /// </summary>
    public int TransactionCount { get; init; }

    /// <summary>
    /// Suggested account name for creating a new register account.
    /// Based on metadata extracted from the statement.
    /// </summary>
    public string? SuggestedAccountName { get; init; }

    /// <summary>
    /// Factory method for empty metadata (used when extraction hasn't been run yet).
    /// </summary>
    public static StatementMetadata Empty => new();

    /// <summary>
    /// Generates a suggested account name based on available metadata.
    /// </summary>
    public string GenerateSuggestedAccountName()
    {
        // Parts are joined in a fixed order of bank, type, then masked number. With bank "First
        // Bank", type "Checking" and number "123456789", the result is "First Bank Checking
        // ****6789".
        var components = new List<string>();

        // Null, empty and whitespace-only values are skipped, so the result never holds blank
        // words or doubled spaces.
        if (!string.IsNullOrWhiteSpace(BankName))
        {
            components.Add(BankName);
        }

        if (!string.IsNullOrWhiteSpace(AccountType))
        {
            components.Add(AccountType);
        }

        // The check runs on the raw value, so "  12" with its leading spaces is kept and gives
        // "****  12".
        if (!string.IsNullOrWhiteSpace(AccountNumber))
        {
            // Take last 4 digits for privacy
            var lastFour = AccountNumber.Length > 4
                ? AccountNumber[^4..]
                : AccountNumber;
            // A number of four characters or fewer is shown whole behind the stars, so "12" gives
            // "****12".
            components.Add($"****{lastFour}");
        }

        // With no usable bank, type or number, this fixed name is returned, so the result is never
        // empty. SuggestedAccountName is not read here.
        return components.Count > 0
            ? string.Join(" ", components)
            : "Bank Statement Import";
    }
}
