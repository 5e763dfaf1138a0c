namespace RenlaRa.Application.AI.Services.NaturalLanguageQuery;

/// <summary>
/// Kind of follow-up question asked about a previous query result.
/// </summary>
public enum FollowUpType
{
    /// <summary>
    /// No explicit values, so reordering members changes their underlying integers.
    /// </summary>
    Detail,
    Compare,
    Confirm,
    Filter
}
