namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Kind of condition a category rule evaluates.
/// </summary>
public enum CategoryRuleType
{
    /// <summary>
    /// Matches on the payee text.
    /// </summary>
    PayeePattern = 0,

    /// <summary>
    /// Matches on the transaction amount range.
    /// </summary>
    AmountRange = 1,

    /// <summary>
    /// Combines several conditions.
    /// </summary>
    Composite = 2
}
