namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Indicates if a transaction is for personal or business use
/// </summary>
public enum BusinessType
{
    /// <summary>
    /// Personal expense/income
    /// </summary>
    Personal = 0,

    /// <summary>
    /// Business-related transaction
    /// </summary>
    Business = 1,

    /// <summary>
    /// Mixed-use transaction (partially business)
    /// </summary>
    Mixed = 2
}
