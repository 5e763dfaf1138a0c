namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Type of category match that was found.
/// </summary>
public enum CategoryMatchType
{
    /// <summary>
    /// No category could be determined.
    /// </summary>
    NoMatch = 0,

    /// <summary>
    /// Exact path match found in category tree.
    /// </summary>
    Exact = 1,

    /// <summary>
    /// Matched at parent level only.
    /// </summary>
    Parent = 2,

    /// <summary>
    /// Matched at child level (e.g., subcategory).
    /// </summary>
    Child = 3,

    /// <summary>
    /// Matched at leaf/detail level.
    /// </summary>
    Leaf = 4,

    /// <summary>
    /// Fuzzy match used (e.g., contains match).
    /// </summary>
    Fuzzy = 5,

    /// <summary>
    /// User explicitly selected the category.
    /// </summary>
    UserSelected = 6
}
