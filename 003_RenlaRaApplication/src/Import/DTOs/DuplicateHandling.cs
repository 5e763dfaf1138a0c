namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// How to handle duplicate transactions during import.
/// </summary>
public enum DuplicateHandling
{
    /// <summary>
    /// Explicit values keep stored choices stable, so these must not be renumbered.
    /// </summary>
    Skip = 0,
    Import = 1,
    Review = 2
}
