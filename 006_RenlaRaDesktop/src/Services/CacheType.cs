namespace RenlaRa.Desktop.Services;

/// <summary>
/// Cache type enumeration
/// </summary>
public enum CacheType
{
    Accounts,
    Transactions,
    Categories,
    Payees,
    /// <summary>
    /// All covers every database cache rather than naming one more type.
    /// </summary>
    All // All database cache
}
