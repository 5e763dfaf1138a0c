namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Type of duplicate match found.
/// </summary>
public enum DuplicateMatchType
{
    /// <summary>
    /// None means no duplicate was found; the other values name which kind of match was hit.
    /// </summary>
    None = 0,
    ExactImportId = 1,
    ExactAmountAndDate = 2,
    DateWindow = 3,
    CheckNumber = 4,
    FuzzyAmount = 5,
    FuzzyPayee = 6
}
