namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Type of duplicate match found.
/// </summary>
public enum DuplicateMatchType
{
    /// <summary>
    /// No duplicate found.
    /// </summary>
    None = 0,

    /// <summary>
    /// Exact match on ImportId (high confidence duplicate).
    /// </summary>
    ExactImportId = 1,

    /// <summary>
    /// Date and amount match (high confidence duplicate).
    /// </summary>
    DateAmountMatch = 2,

    /// <summary>
    /// Fuzzy match based on payee similarity and amount.
    /// </summary>
    FuzzyMatch = 3,

    /// <summary>
    /// Possible duplicate requiring user review.
    /// </summary>
    PossibleMatch = 4
}
