namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Whether a category is used for personal or business transactions.
/// </summary>
public enum CategoryUsageType
{
    /// <summary>
    /// Either marks a category usable for both personal and business transactions.
    /// </summary>
    Personal = 0,
    Business = 1,
    Either = 2
}
