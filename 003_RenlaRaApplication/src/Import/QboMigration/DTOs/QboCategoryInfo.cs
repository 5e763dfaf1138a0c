namespace RenlaRa.Application.Import.QboMigration.DTOs;

using RenlaRa.Domain.Categorization;

/// <summary>
/// Information about a QBO category/expense account.
/// </summary>
public record QboCategoryInfo
{
    /// <summary>
    /// Gets the full category name as it appears in QBO (e.g., "Business:Office Supplies").
    /// </summary>
    public required string QboCategoryName { get; init; }

    /// <summary>
    /// Gets the display name with hierarchy extracted (e.g., "Office Supplies").
    /// </summary>
    public string DisplayName => ExtractDisplayName(QboCategoryName);

    /// <summary>
    /// Gets the inferred category type based on category name patterns.
    /// </summary>
    public CategoryType InferredType { get; init; }

    /// <summary>
    /// Gets the number of transactions using this category.
    /// </summary>
    public int UsageCount { get; init; }

    /// <summary>
    /// Gets the total amount of transactions with this category.
    /// </summary>
    public decimal TotalAmount { get; init; }

    /// <summary>
    /// Gets the top payees associated with this category.
    /// </summary>
    public IReadOnlyList<string> TopPayees { get; init; } = [];

    /// <summary>
    /// Extracts the last segment of the category path for display.
    /// </summary>
    private static string ExtractDisplayName(string fullName)
    {
        // Null, empty or whitespace-only names come back unchanged, untrimmed, so DisplayName
        // never throws and can be empty.
        if (string.IsNullOrWhiteSpace(fullName))
        {
            return fullName;
        }

        // Only the last colon counts, so "Business:Office:Paper" yields "Paper". A trailing colon
        // gives an empty name, and names without a colon are just trimmed.
        var colonIndex = fullName.LastIndexOf(':');
        return colonIndex >= 0 ? fullName[(colonIndex + 1)..].Trim() : fullName.Trim();
    }
}
