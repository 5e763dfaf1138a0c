namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// How a payee name matched an NSI merchant entry.
/// </summary>
public enum NSIMatchType
{
    /// <summary>
    /// Listed from the strictest match to the loosest.
    /// </summary>
    Exact = 0,
    Prefix = 1,
    Fuzzy = 2
}
