namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Tracks how a transaction's category was assigned (or cleared).
/// Used for the AI Categorization Log viewer and as a guard to
/// prevent overwriting deliberate user actions with auto-categorization.
/// </summary>
public enum CategorySource
{
    /// <summary>No category assigned yet</summary>
    None = 0,

    /// <summary>User manually assigned or changed the category</summary>
    Manual = 1,

    /// <summary>Auto-categorized by a matching expression rule</summary>
    Rule = 2,

    /// <summary>Auto-categorized from transaction history (high-confidence recent match)</summary>
    Recent = 3,

    /// <summary>Auto-categorized by AI suggestion</summary>
    AI = 4,

    /// <summary>User explicitly cleared the category — auto-categorization must not override</summary>
    UserCleared = 5
}
