namespace RenlaRa.Domain.Import;

/// <summary>
/// Type of resolution to apply automatically.
/// </summary>
public enum DuplicateResolutionType
{
    /// <summary>
    /// Always skip matching transactions.
    /// </summary>
    Skip = 0,

    /// <summary>
    /// Always import matching transactions (allow duplicates).
    /// </summary>
    Allow = 1,

    /// <summary>
    /// Merge the transactions (use incoming import data).
    /// </summary>
    Merge = 2
}
